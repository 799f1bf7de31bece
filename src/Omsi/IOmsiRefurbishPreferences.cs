/*
 * Read-only settings that decide whether, where and in which format a refurbish result log is
 * written.
 */
namespace Nokia.CareSuite.MultiTools.Omsi
{
  interface IOmsiRefurbishPreferences
  {
    bool LogEnabled { get; }    
    string LogPath { get; }
    string LogFormat { get; }
  }

  
}
