/*
 * Reads a phone's product code, current software version and available update versions
 * asynchronously, and reports them through a single event. ReadAsync starts a PhoneInfo read. Its
 * callback collects the firmware fields and the update list in two separate try blocks, so data
 * read before a failure still reaches the listener. The event arguments carry the connection, an
 * OmsiProductInfo built from whatever was read, and the first error caught, if there was one.
 */
using System;
using System.Collections.Generic;
using Nokia.CareSuite.Connectivity;
using Nokia.CareSuite.Diagnostics;
using Nokia.CareSuite.MultiTools.Primitives;
using Nokia.Omsi.Data;
using Nokia.Omsi.Module.v20;

namespace Nokia.CareSuite.MultiTools.Omsi
{
    internal sealed class OmsiProductInfoReader : IProductInfoReader
    {
        private readonly OmsiModule module;
        private readonly Connection oclConnection;
        private readonly OmsiConnectionInternal connection;

        /// <summary>
        /// Module and oclConnection are required. Connection is not checked here; it is only handed
        /// on to the completion event arguments.
        /// </summary>
        public OmsiProductInfoReader(OmsiModule module, Connection oclConnection, OmsiConnectionInternal connection)
        {
            if (module == null)
                throw new ArgumentNullException("module");

            if (oclConnection == null)
                throw new ArgumentNullException("oclConnection");

            this.module = module;
            this.oclConnection = oclConnection;
            this.connection = connection;
        }

        public event EventHandler<ProductInfoReadCompletedEventArgs> ProductInfoReadCompleted;

        public void ReadAsync()
        {
            PhoneInfo phoneInfo = new PhoneInfo(this.module, this.oclConnection);
            // The PhoneInfo instance is passed as the async state, so the callback can call
            // EndRead on the same object that began the read.
            phoneInfo.BeginRead(true, ProductInfoReadCallback, phoneInfo);
        }

        string IProductInfoReader.ReadImei()
        {
            throw new NotSupportedException();
        }

        private void ProductInfoReadCallback(IAsyncResult result)
        {
            // If the async state is not a PhoneInfo, the callback does nothing and no completion
            // event is raised.
            PhoneInfo phoneInfo = result.AsyncState as PhoneInfo;
            if (phoneInfo != null)
            {
                // These values start empty so an OmsiProductInfo can always be built, even when
                // reading fails part way through.
                string softwareVersion = string.Empty;
                string productCode = string.Empty;
                List<string> softwareVersions = new List<string>();
                Exception error = null;
                PhoneInformationResult phoneInformationResult = null;
                try
                {
                    phoneInformationResult = phoneInfo.EndRead(false, result);
                    productCode = phoneInformationResult.PhoneInformation.FirmwareVersion.ProductConfiguration;
                    softwareVersion = phoneInformationResult.PhoneInformation.FirmwareVersion.Version;
                }
                catch (Exception ex)
                {
                    Tracer<OmsiProductInfoReader>.WriteWarning(ex, "Error while reading product information");
                    error = ex;
                }

                // This block runs even when the first one failed. An exception here is traced, but
                // it replaces the recorded error only if no earlier error exists.
                try
                {
                    if (phoneInformationResult.UpdateInformation.FirmwareVersions != null)
                    {
                        foreach (FirmwareVersion firmwareVersion in phoneInformationResult.UpdateInformation.FirmwareVersions)
                        {
                            softwareVersions.Add(firmwareVersion.Version);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Tracer<OmsiProductInfoReader>.WriteWarning(ex, "Error while reading update information");
                    if (error == null)
                        error = ex;
                }

                // When no update versions were collected, the Status of the product info reports
                // NotFound instead of Normal.
                OmsiProductInfo productInfo = new OmsiProductInfo(productCode, softwareVersion, softwareVersions);
                // The delegate is copied to a local first, so a handler removed between the null
                // check and the call cannot cause a null invocation.
                EventHandler<ProductInfoReadCompletedEventArgs> handler = this.ProductInfoReadCompleted;
                if (handler != null)
                {
                    handler(this, new ProductInfoReadCompletedEventArgs(this.connection, productInfo, error));
                }
            }
        }
    }
}
