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
        /// The factory behind the returned channel is not kept, so only the channel itself can be
        /// closed or aborted by the caller.
        /// </summary>
        public static IClientChannel GetClientChannel<T>(string serviceUri)
        {
            ChannelFactory<T> factory = CreateChannelFactory<T>(serviceUri);
            return (IClientChannel)factory.CreateChannel();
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
