// Stand-in for the agent host: an agent that owns a plugin manager, which starts and stops the
// plug-ins added to it and finds them by type. It lets the plug-in run outside the real host.
using System;
using System.Collections.Generic;
using System.Linq;
using DCF.Interfaces;
using Torritix.Client.Framework.Interfaces;

namespace Torritix.Client.Framework
{
    /// <summary>
    /// The agent that hosts the plug-ins
    /// </summary>
    public class Agent : IAgent
    {
        /// <summary>
        /// An agent for a product
        /// </summary>
        public Agent(string productName, string productVersion)
        {
            ProductName = productName;
            ProductVersion = productVersion;
        }

        /// <summary>
        /// The agent's plugin manager
        /// </summary>
        public PluginManager PluginManager { get; } = new PluginManager();

        IPluginManager IAgent.PluginManager => PluginManager;

        /// <summary>
        /// Name of the hosting product
        /// </summary>
        public string ProductName { get; }

        /// <summary>
        /// Version of the hosting product
        /// </summary>
        public string ProductVersion { get; }
    }

    /// <summary>
    /// Starts, stops and finds the plug-ins added to it
    /// </summary>
    public class PluginManager : IPluginManager
    {
        private readonly List<IFrameworkPlugin> _plugins = new List<IFrameworkPlugin>();

        /// <summary>
        /// Raised once the plug-ins have started
        /// </summary>
        public event EventHandler<PluginsStartedEventArgs> PluginsStarted;

        /// <summary>
        /// Add a plug-in
        /// </summary>
        public void Add(IFrameworkPlugin plugin)
        {
            _plugins.Add(plugin);
        }

        /// <summary>
        /// Start the plug-ins in the order added, then report them started
        /// </summary>
        public void StartPlugins()
        {
            foreach (var plugin in _plugins)
            {
                plugin.OnStartPlugin();
            }

            PluginsStarted?.Invoke(this, new PluginsStartedEventArgs { ChangedPlugins = _plugins.ToList() });
        }

        /// <summary>
        /// Stop the plug-ins in the reverse order
        /// </summary>
        public void StopPlugins()
        {
            for (var i = _plugins.Count - 1; i >= 0; i--)
            {
                _plugins[i].OnStopPlugin();
            }
        }

        /// <summary>
        /// Find a plug-in by its type
        /// </summary>
        public T FindPluginByType<T>(PluginResolution resolution) where T : IFrameworkPlugin
        {
            return _plugins.OfType<T>().FirstOrDefault();
        }

        /// <summary>
        /// Find a plug-in by its type
        /// </summary>
        public IFrameworkPlugin FindPluginByType(Type pluginType, PluginResolution resolution)
        {
            return _plugins.FirstOrDefault(pluginType.IsInstanceOfType);
        }
    }
}
