/*
 * Flashes a chosen software version onto a phone in two asynchronous stages. Start raises an
 * initial progress event and begins a PhoneInfo read, passing the requested version string along.
 * The read callback stores the phone and update information, looks up the matching firmware entry
 * and starts an UpdatePhone run. Update progress is forwarded to listeners. A failed read, a
 * version that is not found and the end of the update all report through the completed event,
 * carrying either null or the exception.
 */
using System;
using System.Linq;
using Nokia.CareSuite.Diagnostics;
using Nokia.CareSuite.Connectivity;
using Nokia.CareSuite.MultiTools.Primitives;
using Nokia.Omsi;
using Nokia.Omsi.Data;
using Nokia.Omsi.Module.v20;

namespace Nokia.CareSuite.MultiTools.Omsi
{
    internal sealed class OmsiSoftwareUpdate : ISoftwareUpdate
    {
        private readonly OmsiModule module;
        private readonly Connection oclConnection;
        private readonly OmsiConnectionInternal omsiConnection;

        /// <summary>
        /// The reader and updater live only for their own stage. Each completion handler sets its
        /// one to null in a finally block.
        /// </summary>
        private UpdatePhone phoneUpdater;
        private PhoneInfo phoneInfoReader;
        private PhoneInformation phoneInformation;
        private UpdateInformation updateInformation;

        private EventHandler<FlashingProgressEventArgs> progress;

        private EventHandler<FlashingCompletedEventArgs> completed;

        /// <summary>
        /// This starts as an empty delegate, so the field is never null, unlike progress and
        /// completed.
        /// </summary>
        private EventHandler<UserInteractionEventArgs> userInteraction = delegate(object sender, UserInteractionEventArgs e) { };

        internal OmsiSoftwareUpdate(OmsiConnectionInternal omsiConnectionInternal, OmsiModule module, Connection oclConnection)
        {
            omsiConnection = omsiConnectionInternal;
            this.module = module;
            this.oclConnection = oclConnection;
        }

        public event EventHandler<FlashingProgressEventArgs> OnProgress
        {
            add { progress += value; }
            remove { progress -= value; }
        }

        public event EventHandler<FlashingCompletedEventArgs> OnCompleted
        {
            add { completed += value; }
            remove { completed -= value; }
        }

        public event EventHandler<UserInteractionEventArgs> OnUserInteraction
        {
            add { userInteraction += value; }
            remove { userInteraction -= value; }
        }

        public void Start(string softwareVersion)
        {
            var localProgress = progress;
            if (localProgress != null)
            {
                // A fixed value of 1 and a fixed message are reported before any phone
                // communication begins.
                localProgress(this, new FlashingProgressEventArgs(omsiConnection, 1, "Starting refurbish"));
            }

            this.phoneInfoReader = new PhoneInfo(module, oclConnection);
            // The requested version is passed as the async state and read back as a string in the
            // handler.
            this.phoneInfoReader.BeginRead(true, HandlePhoneInfoReadingCompleted, softwareVersion);
        }

        public void SetUserInteraction(bool continueAction)
        {
        }

        private void HandlePhoneInfoReadingCompleted(IAsyncResult asyncResult)
        {
            var firmwareVersion = asyncResult.AsyncState as string;

            try
            {
                PhoneInformationResult result = this.phoneInfoReader.EndRead(false, asyncResult);
                this.phoneInformation = result.PhoneInformation;
                this.updateInformation = result.UpdateInformation;
            }
            catch (Exception ex)
            {
                Tracer<OmsiSoftwareUpdate>.WriteWarning(ex, "Problem occurred with phone info reading");
                this.phoneInformation = null;
                this.updateInformation = null;
                this.RaiseCompletedEvent(ex);
                return;
            }
            finally
            {
                // The finally block clears the reader on both paths. On failure, completed has
                // already been raised by this point.
                this.phoneInfoReader = null;
            }

            FirmwareVersion selectedSoftWareVersion = null;

            // A null FirmwareVersions list is treated as empty, which leads to "not found". The
            // match ignores case, so a request for "abc" selects an entry with version "ABC". The
            // loop does not stop at the first match, so the last matching entry wins.
            foreach (FirmwareVersion version in this.updateInformation.FirmwareVersions ?? Enumerable.Empty<FirmwareVersion>())
            {
                if (string.Compare(version.Version, firmwareVersion, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    selectedSoftWareVersion = version;
                }
            }

            if (selectedSoftWareVersion == null)
            {
                this.RaiseCompletedEvent(new ArgumentException(string.Format("Software version {0} not found", firmwareVersion)));
                return;
            }
            this.BeginSoftwareUpdate(selectedSoftWareVersion);
        }

        private void BeginSoftwareUpdate(FirmwareVersion firmwareVersion)
        {
            // PhoneId comes from the information stored in the first stage, so this must run only
            // after a successful read.
            this.phoneUpdater = new UpdatePhone(module, oclConnection, this.phoneInformation.PhoneId);
            // The handler is subscribed before BeginUpdate, so progress from the very start of the
            // update reaches listeners.
            this.phoneUpdater.ProgressEvent += HandlePhoneUpdaterProgressEvent;
            this.phoneUpdater.BeginUpdate(firmwareVersion, HandleSoftwareUpdateCompleted, null);
        }

        private void HandleSoftwareUpdateCompleted(IAsyncResult asyncResult)
        {
            Exception error = null;
            try
            {
                this.phoneUpdater.EndUpdate(asyncResult);
            }
            catch (Exception ex)
            {
                Tracer<OmsiSoftwareUpdate>.WriteWarning(ex, "SoftwareUpdate failed");
                error = ex;
            }
            finally
            {
                // The finally block clears the updater and raises completed in every case: with
                // null on success, or with the exception that was caught.
                this.phoneUpdater = null;
                this.RaiseCompletedEvent(error);
            }
        }

        private void HandlePhoneUpdaterProgressEvent(object sender, ProgressEventArgs e)
        {
            // TotalActionProgress is forwarded unchanged as the progress value that listeners
            // receive, and ActivityName is forwarded as the message.
            Tracer<OmsiSoftwareUpdate>.WriteInformation("SoftwareUpdate: {0}% Message: {1}", e.TotalActionProgress, e.ActivityName);
            var localProgress = progress;
            if (localProgress != null)
            {
                localProgress(this, new FlashingProgressEventArgs(omsiConnection, e.TotalActionProgress, e.ActivityName));
            }
        }

        private void RaiseCompletedEvent(Exception exception)
        {
            var localCompleted = completed;
            if (localCompleted != null)
            {
                // Handlers receive the ConnectionId string as the sender, not this
                // OmsiSoftwareUpdate instance.
                localCompleted(omsiConnection.ConnectionId, new FlashingCompletedEventArgs(omsiConnection, exception));
            }
        }
    }
}
