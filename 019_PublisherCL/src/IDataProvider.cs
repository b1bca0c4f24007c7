using System.ServiceModel;

namespace PublisherCL
{
    /// <summary>
    /// A data extension as its helper program (FentaNix) serves it to the module over the local
    /// link. Results are the plug-in's: 0 is success.
    /// </summary>
    [ServiceContract(CallbackContract = typeof(IDataProviderContainer))]
    public interface IDataProvider
    {
        /// <summary>
        /// Shows the plug-in's configuration; 0 saved, 1 canceled, 3 failed.
        /// </summary>
        [OperationContract]
        int Configure();

        /// <summary>
        /// Initializes the plug-in with its saved settings.
        /// </summary>
        [OperationContract]
        int Initialize();

        /// <summary>
        /// Starts polling the publisher service for the extension's messages.
        /// </summary>
        [OperationContract]
        int StartPublishing();

        /// <summary>
        /// Stops polling and shuts the plug-in down.
        /// </summary>
        [OperationContract]
        int Shutdown();

        /// <summary>
        /// Takes the caller's callback object as a container to keep alive.
        /// </summary>
        [OperationContract]
        void RegisterContainer();

        /// <summary>
        /// The helper program's process id.
        /// </summary>
        int ProcessId { [OperationContract] get; }
    }
}
