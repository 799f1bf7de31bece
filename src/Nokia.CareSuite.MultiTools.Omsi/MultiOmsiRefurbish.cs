using Nokia.CareSuite.Connectivity;
using Nokia.CareSuite.MultiTools.Primitives;
using Nokia.Omsi.Module.v20;
using Nokia.CareSuite.Preferences;


namespace Nokia.CareSuite.MultiTools.Omsi
{
    /// <summary>
    /// <para>Summary: Represents the refurbish instance.</para>
    /// <para>Summary: An instance of <see cref="MultiOmsiRefurbish"/> class should be 
    /// created for refurbishing a particular phone.</para>
    /// </summary>
    public sealed class MultiOmsiRefurbish : IMultiRefurbish, IProductAdaptation
    {
        /// <summary>
        /// Typed as IMultiOmsi because MultiOmsi implements OmsiModule and GetConnection
        /// explicitly, so they can only be reached through the interface.
        /// </summary>
        private readonly IMultiOmsi omsi;
        private readonly IOmsiRefurbishPreferences omsiRefurbishPreferences;

        /// <summary>
        /// <para>Summary: Constructor for the <see cref="MultiOmsiRefurbish"/> class.</para>
        /// </summary>
        /// <param name="omsi">Instance of type <see cref="MultiOmsi"/></param>
        public MultiOmsiRefurbish(MultiOmsi omsi, IPreferences preferences)
        {
            this.omsi = omsi;
            // The wrapper rejects a null preferences with ArgumentNullException, so this
            // constructor fails there too.
            this.omsiRefurbishPreferences = new OmsiRefurbishPreferences(preferences);
        }

        string IProductAdaptation.AdaptationType { get { return "OMSI"; } }

        /// <summary>
        /// Only OmsiConnectionInternal is handled. Any other connection type, or null, yields null
        /// instead of an exception.
        /// </summary>
        IRefurbish IMultiRefurbish.GetRefurbish(IConnection connection)
        {
            OmsiConnectionInternal omsiConnection = connection as OmsiConnectionInternal;
            if (omsiConnection != null)
            {
                // The OCL connection is looked up by the connection's id on every call and is not
                // cached here.
                return new OmsiRefurbish(omsiConnection, omsi.OmsiModule, omsi.GetConnection(omsiConnection.ConnectionId), omsiRefurbishPreferences);
            }

            return null;
        }

        /// <summary>
        /// Same type test as GetRefurbish. Other connection types yield null.
        /// </summary>
        IProductInfoReader IMultiRefurbish.GetProductInfoReader(IConnection connection)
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
