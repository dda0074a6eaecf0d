using System;

namespace RalbeBexCommon.ObjectModel
{
    /// <summary>
    /// Stores the data from the client being specific to a certain plugin.
    /// </summary>
    [Serializable]
    public class ClientPluginData
    {
        /// <summary>
        /// Gets or sets the client unique id.
        /// </summary>
        /// <value>The client unique id.</value>
        public int ClientUniqueId { get; set; }

        /// <summary>
        /// Gets or sets the plugin unique id.
        /// </summary>
        /// <value>The plugin unique id.</value>
        public int PluginUniqueId { get; set; }

        /// <summary>
        /// Gets or sets the status of the code.
        /// </summary>
        /// <value>The status of the code.</value>
        /// <remarks>The status is how the client is doing for the given PluginUniqueId</remarks>
        public object Status { get; set; }
    }
}
