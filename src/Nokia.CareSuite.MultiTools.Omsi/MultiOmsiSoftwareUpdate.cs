using Nokia.CareSuite.Connectivity;
using Nokia.CareSuite.MultiTools.Primitives;
using Nokia.Omsi.Module.v20;
using Nokia.CareSuite.MultiTools.Omsi;

namespace Nokia.CareSuite.MultiTools.Omsi
{
    /// <summary>
    /// <para>Summary: Represents the software update instance.</para>
    /// <para>Summary: An instance of <see cref="MultiOmsiSoftwareUpdate"/> class should be 
    /// created for refurbishing a particular phone.</para>
    /// </summary>
    public sealed class MultiOmsiSoftwareUpdate : IMultiSoftwareUpdate, IProductAdaptation
    {
        /// <summary>
        /// Typed as IMultiOmsi so that MultiOmsi's explicit interface members can be called.
        /// </summary>
        private readonly IMultiOmsi omsi;
        /// <summary>
        /// <para>Summary: Constructor for the <see cref="MultiOmsiSoftwareUpdate"/> class.</para>
        /// </summary>
        /// <param name="omsi">Instance of type <see cref="MultiOmsi"/></param>
        public MultiOmsiSoftwareUpdate(MultiOmsi omsi)
        {
            this.omsi = omsi;
        }

        string IProductAdaptation.AdaptationType { get { return "OMSI"; } }

        /// <summary>
        /// Returns null for null or non-OMSI connections, so callers must check the result.
        /// </summary>
        ISoftwareUpdate IMultiSoftwareUpdate.GetSoftwareUpdate(IConnection connection)
        {
            OmsiConnectionInternal omsiConnection = connection as OmsiConnectionInternal;
            if (omsiConnection != null)
            {
                // A new OmsiSoftwareUpdate is built per call. Its module and OCL connection are
                // read fresh from omsi each time.
                return new OmsiSoftwareUpdate(omsiConnection, omsi.OmsiModule, omsi.GetConnection(omsiConnection.ConnectionId));
            }

            return null;
        }

        IProductInfoReader IMultiSoftwareUpdate.GetProductInfoReader(Nokia.CareSuite.Connectivity.IConnection connection)
        {
            OmsiConnectionInternal omsiConnection = connection as OmsiConnectionInternal;
            if (omsiConnection != null)
            {
                return new OmsiProductInfoReader(omsi.OmsiModule, omsi.GetConnection(omsiConnection.ConnectionId), omsiConnection);
            }

            return null;
        }
    }
}
