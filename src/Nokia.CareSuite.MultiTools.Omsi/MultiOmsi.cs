/*
 * Gives OMSI tools one shared way to reach the loaded OMSI module and to turn a connection id into
 * an OCL connection object. It does this by handing each request to the injected loader and
 * connectivity objects, and the constructor refuses null for either one.
 */
using System;
using Nokia.CareSuite.Connectivity;
using Nokia.CareSuite.ProductAdaptation;
using Nokia.Omsi.Module.v20;

namespace Nokia.CareSuite.MultiTools.Omsi
{
    /// <summary>
    /// Manages <see cref="MultiOmsi"/>'s life time.
    /// </summary>
    public sealed class MultiOmsi : IMultiOmsi
    {
        private readonly OmsiConnectivity connectivity;
        private readonly IOmsiLoader omsiLoader;

        /// <summary>
        /// Constructor for the <see cref="MultiOmsi"/>.
        /// </summary>
        /// <param name="connectivity">An instance of <see cref="OmsiConnectivity"/>.</param>
        public MultiOmsi(OmsiConnectivity connectivity, IOmsiLoader omsiLoader)
        {
            if (connectivity == null)
                throw new ArgumentNullException("connectivity");

            if (omsiLoader == null)
                throw new ArgumentNullException("omsiLoader");

            this.connectivity = connectivity;
            this.omsiLoader = omsiLoader;
        }

        #region IMultiOmsi implementation

        OmsiModule IMultiOmsi.OmsiModule { get { return this.omsiLoader.OmsiModule; } }

        /// <summary>
        /// Resolves the id through the connectivity object. The refurbish and software update
        /// factories pass the ConnectionId of the OmsiConnectionInternal they were given.
        /// </summary>
        Nokia.Omsi.Data.Connection IMultiOmsi.GetConnection(string connectionId)
        {
            return this.connectivity.GetOclConnection(connectionId);
        }
        #endregion IMultiOmsi implementation
    }
}
