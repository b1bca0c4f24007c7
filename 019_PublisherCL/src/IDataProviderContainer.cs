using System.ServiceModel;

namespace PublisherCL
{
    /// <summary>
    /// The module's side of a data extension link, which the helper program pings to learn the
    /// module is still there.
    /// </summary>
    public interface IDataProviderContainer
    {
        /// <summary>
        /// One-way: the helper learns of a module that is gone from the send failing (Mono's duplex
        /// channel carries no callback replies).
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void Ping();
    }
}
