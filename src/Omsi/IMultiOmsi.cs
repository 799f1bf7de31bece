/*
 * Declares access to a shared OmsiModule and a lookup of a Connection by identifier string.
 */
using Nokia.Omsi.Data;
using Nokia.Omsi.Module.v20;

namespace Nokia.CareSuite.MultiTools.Omsi
{
  interface IMultiOmsi
  {
    OmsiModule OmsiModule{get;}
    Connection GetConnection(string connectionId);
  }
}
