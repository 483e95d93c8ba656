namespace serviceLib
{
    using System;
    using System.ServiceModel;

    /// <summary>
    /// Builds WCF client proxies over BasicHttpBinding for a service contract T given as an address
    /// string.
    /// </summary>
    public class ConnectWCF
    {
        /// <summary>
        /// The factory behind the returned channel is not kept: it is released when the caller
        /// closes or aborts the channel.
        /// </summary>
        public static IClientChannel GetClientChannel<T>(string serviceUri)
        {
            ChannelFactory<T> factory = CreateChannelFactory<T>(serviceUri);
            IClientChannel channel = (IClientChannel)factory.CreateChannel();
            channel.Closed += (sender, e) => factory.Abort();
            return channel;
        }

        public static ChannelFactory<T> CreateChannelFactory<T>(string url)
        {
            BasicHttpBinding myBinding = new BasicHttpBinding();
            if (url != null && url.StartsWith("https", StringComparison.OrdinalIgnoreCase))
                myBinding.Security.Mode = BasicHttpSecurityMode.Transport;
            return new ChannelFactory<T>(myBinding, new EndpointAddress(url));
        }
    }
}
