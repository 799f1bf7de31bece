// Stand-in for the OMSI module v2.0 (Nokia.Omsi.Module.v20): reads and flashes the simulated phone of a Connection.
// Each operation completes before its Begin... call returns.
using System;
using System.Threading.Tasks;
using Nokia.Omsi.Data;

namespace Nokia.Omsi.Module.v20
{
    public sealed class OmsiModule
    {
    }

    internal static class Operation
    {
        public static IAsyncResult Run<T>(Func<T> operation, AsyncCallback callback, object state)
        {
            TaskCompletionSource<T> completion = new TaskCompletionSource<T>(state);
            try
            {
                completion.SetResult(operation());
            }
            catch (Exception ex)
            {
                completion.SetException(ex);
            }

            callback(completion.Task);
            return completion.Task;
        }

        public static T End<T>(IAsyncResult asyncResult)
        {
            return ((Task<T>)asyncResult).GetAwaiter().GetResult();
        }
    }

    public sealed class PhoneInfo
    {
        private readonly Connection connection;

        public PhoneInfo(OmsiModule module, Connection connection)
        {
            this.connection = connection;
        }

        public IAsyncResult BeginRead(bool readUpdateInformation, AsyncCallback callback, object state)
        {
            return Operation.Run(Read, callback, state);
        }

        public PhoneInformationResult EndRead(bool cancel, IAsyncResult asyncResult)
        {
            return Operation.End<PhoneInformationResult>(asyncResult);
        }

        private PhoneInformationResult Read()
        {
            if (connection.PhoneInformation == null)
                throw new InvalidOperationException("No phone on the connection.");

            return new PhoneInformationResult { PhoneInformation = connection.PhoneInformation, UpdateInformation = connection.UpdateInformation };
        }
    }

    public sealed class UpdatePhone
    {
        private readonly Connection connection;

        public UpdatePhone(OmsiModule module, Connection connection, PhoneId phoneId)
        {
            this.connection = connection;
        }

        public event EventHandler<ProgressEventArgs> ProgressEvent;

        public IAsyncResult BeginUpdate(FirmwareVersion firmwareVersion, AsyncCallback callback, object state)
        {
            return Operation.Run(() => Flash(firmwareVersion, "Updating to "), callback, state);
        }

        public void EndUpdate(IAsyncResult asyncResult)
        {
            Operation.End<FirmwareVersion>(asyncResult);
        }

        public IAsyncResult BeginRefurbish(FirmwareVersion firmwareVersion, AsyncCallback callback, object state)
        {
            return Operation.Run(() => Flash(firmwareVersion, "Refurbishing with "), callback, state);
        }

        public void EndRefurbish(IAsyncResult asyncResult)
        {
            Operation.End<FirmwareVersion>(asyncResult);
        }

        private FirmwareVersion Flash(FirmwareVersion firmwareVersion, string activity)
        {
            if (firmwareVersion == null)
                throw new ArgumentNullException("firmwareVersion");

            for (int progress = 25; progress <= 100; progress += 25)
            {
                EventHandler<ProgressEventArgs> handler = ProgressEvent;
                if (handler != null)
                    handler(this, new ProgressEventArgs(progress, activity + firmwareVersion.Version));
            }

            connection.PhoneInformation.FirmwareVersion = firmwareVersion;
            return firmwareVersion;
        }
    }
}
