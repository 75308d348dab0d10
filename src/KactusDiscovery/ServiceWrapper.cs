using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Opens a channel of the contract T to the service at net.tcp://host:port/T.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public ServiceWrapper(string host, string port)
        {
            var address = new EndpointAddress("net.tcp://" + host + ":" + port + "/" + typeof(T).Name);
            Channel = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), address).CreateChannel();
        }

        public T Channel { get; private set; }
    }
}
