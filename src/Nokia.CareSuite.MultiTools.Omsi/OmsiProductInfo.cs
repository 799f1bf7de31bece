using System.Collections.Generic;
using System.Collections.ObjectModel;
using Nokia.CareSuite.MultiTools.Primitives;

namespace Nokia.CareSuite.MultiTools.Omsi
{
    /// <summary>
    /// <para>Summary: Represents all the product info information</para>
    /// <para>Summary: An instance of <see cref="OmsiProductInfo"/> class should be 
    /// created for a particular phone.</para>
    /// </summary>
    internal sealed class OmsiProductInfo : IProductInfo
    {
        /// <summary>
        /// softwareVersions must not be null, because AsReadOnly is called on it. The collection
        /// wraps the list rather than copying it.
        /// </summary>
        public OmsiProductInfo(string productCode, string softwareVersion, List<string> softwareVersions)
        {
            this.ProductCode = productCode;
            this.SoftwareVersion = softwareVersion;
            this.AvailableSoftwareVersions = softwareVersions.AsReadOnly();
        }

        public string ProductCode { get; private set; }

        public string SoftwareVersion { get; private set; }

        /// <summary>
        /// Derived on each read. An empty version list reports NotFound, for example when the
        /// update-information read failed.
        /// </summary>
        public SoftwareStatus Status { get { return this.AvailableSoftwareVersions.Count > 0 ? SoftwareStatus.Normal : SoftwareStatus.NotFound; } }

        public ReadOnlyCollection<string> AvailableSoftwareVersions { get; private set; }
    }
}
