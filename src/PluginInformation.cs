namespace Torritix.DTM.Client.Platinum
{
    /// <summary>
    /// Information about plugin
    /// </summary>
    public struct PluginInformation
    {
        /// <summary>
        /// Plugin Id
        /// </summary>
        public const string Id = "{42634013-56b7-49ee-a4d6-15f8b83185bb}";
        /// <summary>
        /// Plugin version
        /// </summary>
        public const string Version = "1.0.0";
    }
}
