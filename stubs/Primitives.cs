// Stand-in for MultiTools' contract for product adaptations (Nokia.CareSuite.MultiTools.Primitives).
using System;
using System.Collections.ObjectModel;
using Nokia.CareSuite.Connectivity;

namespace Nokia.CareSuite.MultiTools.Primitives
{
    public enum SoftwareStatus { Normal, NotFound }

    public interface IProductAdaptation
    {
        string AdaptationType { get; }
    }

    public interface IMultiSoftwareUpdate
    {
        ISoftwareUpdate GetSoftwareUpdate(IConnection connection);
        IProductInfoReader GetProductInfoReader(IConnection connection);
    }

    public interface IMultiRefurbish
    {
        IRefurbish GetRefurbish(IConnection connection);
        IProductInfoReader GetProductInfoReader(IConnection connection);
    }

    public interface ISoftwareUpdate
    {
        event EventHandler<FlashingProgressEventArgs> OnProgress;
        event EventHandler<FlashingCompletedEventArgs> OnCompleted;
        event EventHandler<UserInteractionEventArgs> OnUserInteraction;
        void Start(string softwareVersion);
        void SetUserInteraction(bool continueAction);
    }

    public interface IRefurbish : ISoftwareUpdate
    {
        event EventHandler<AdvancedUserInteractionEventArgs> OnAdvancedUserInteraction;
    }

    public interface IProductInfoReader
    {
        event EventHandler<ProductInfoReadCompletedEventArgs> ProductInfoReadCompleted;
        void ReadAsync();
        string ReadImei();
    }

    public interface IProductInfo
    {
        string ProductCode { get; }
        string SoftwareVersion { get; }
        SoftwareStatus Status { get; }
        ReadOnlyCollection<string> AvailableSoftwareVersions { get; }
    }

    public class ProductInfoReadCompletedEventArgs : EventArgs
    {
        public ProductInfoReadCompletedEventArgs(IConnection connection, IProductInfo productInfo, Exception error)
        {
            Connection = connection;
            ProductInfo = productInfo;
            Error = error;
        }

        public IConnection Connection { get; }
        public IProductInfo ProductInfo { get; }
        public Exception Error { get; }
    }

    public class FlashingProgressEventArgs : EventArgs
    {
        public FlashingProgressEventArgs(IConnection connection, int progress, string message)
        {
            Connection = connection;
            Progress = progress;
            Message = message;
        }

        public IConnection Connection { get; }
        public int Progress { get; }
        public string Message { get; }
    }

    public class FlashingCompletedEventArgs : EventArgs
    {
        public FlashingCompletedEventArgs(IConnection connection, Exception error)
        {
            Connection = connection;
            Error = error;
        }

        public IConnection Connection { get; }
        public Exception Error { get; }
    }

    public class UserInteractionEventArgs : EventArgs
    {
    }

    public class AdvancedUserInteractionEventArgs : EventArgs
    {
    }
}
