namespace serviceLib
{
    using System.ServiceModel;

    /// <summary>
    /// The plugin service's contract, reached through ConnectWCF.GetClientChannel.
    /// </summary>
    [ServiceContract]
    public interface IPluginUpdateService
    {
        /// <summary>
        /// HasUpdate when the service holds a newer version of the plugin than pluginVersion.
        /// </summary>
        [OperationContract]
        PluginUpdate GetPluginUpdate(string pluginName, string pluginVersion);
    }
}
