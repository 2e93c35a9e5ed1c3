// Stand-in for the agent framework's assemblies (Torritix.Client.Framework and DCF.Interfaces):
// the types and members that the plug-in uses, written from its callers.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DCF.Interfaces;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.PluginConditions;

namespace Torritix.Client.Framework.Interfaces
{
    /// <summary>
    /// The agent that hosts the plug-ins
    /// </summary>
    public interface IAgent
    {
        /// <summary>
        /// The agent's plugin manager
        /// </summary>
        IPluginManager PluginManager { get; }

        /// <summary>
        /// Name of the hosting product
        /// </summary>
        string ProductName { get; }

        /// <summary>
        /// Version of the hosting product
        /// </summary>
        string ProductVersion { get; }
    }

    /// <summary>
    /// Finds the plug-ins that the agent loaded and reports when they start
    /// </summary>
    public interface IPluginManager
    {
        /// <summary>
        /// Raised once the plug-ins have started
        /// </summary>
        event EventHandler<PluginsStartedEventArgs> PluginsStarted;

        /// <summary>
        /// Find a plug-in by its type
        /// </summary>
        T FindPluginByType<T>(PluginResolution resolution) where T : IFrameworkPlugin;

        /// <summary>
        /// Find a plug-in by its type
        /// </summary>
        IFrameworkPlugin FindPluginByType(Type pluginType, PluginResolution resolution);
    }

    /// <summary>
    /// A plug-in that the agent starts and stops
    /// </summary>
    public interface IFrameworkPlugin
    {
        /// <summary>
        /// Called when the plug-in starts
        /// </summary>
        void OnStartPlugin();

        /// <summary>
        /// Called when the plug-in stops
        /// </summary>
        void OnStopPlugin();
    }

    /// <summary>
    /// A plug-in that describes itself to the agent
    /// </summary>
    public interface IAgentPlugin
    {
        /// <summary>
        /// Information about the plug-in
        /// </summary>
        AgentPluginInfo GetAgentPluginInfo();
    }

    /// <summary>
    /// A plug-in that reports changes of its condition
    /// </summary>
    public interface IFrameworkPluginConditionNotification
    {
        /// <summary>
        /// Raised when the plug-in's condition changes
        /// </summary>
        event EventHandler PluginConditionChangeHandler;

        /// <summary>
        /// The plug-in's current condition
        /// </summary>
        Task<PluginCondition> CurrentConditionAsync();
    }
}

namespace Torritix.Client.Framework.Common
{
    /// <summary>
    /// Information about an agent plug-in
    /// </summary>
    public class AgentPluginInfo
    {
        /// <summary>
        /// Plug-in name
        /// </summary>
        public string PluginName { get; set; }

        /// <summary>
        /// Plug-in id
        /// </summary>
        public Guid PluginGuid { get; set; }

        /// <summary>
        /// Plug-in version
        /// </summary>
        public string PluginVersion { get; set; }

        /// <summary>
        /// Plug-in description
        /// </summary>
        public string PluginDescription { get; set; }

        /// <summary>
        /// Plug-in API version
        /// </summary>
        public string PluginApiVersion { get; set; }

        /// <summary>
        /// Whether the plug-in is enabled
        /// </summary>
        public bool PluginEnabled { get; set; }
    }
}

namespace Torritix.Client.Framework.Common.Annotations
{
    /// <summary>
    /// Marks a class as a plug-in
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class PluginAttribute : Attribute
    {
        /// <summary>
        /// A plug-in with its id and name
        /// </summary>
        public PluginAttribute(string id, string name)
        {
        }

        /// <summary>
        /// Plug-in description
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Plug-in version
        /// </summary>
        public string Version { get; set; }
    }

    /// <summary>
    /// The plug-in's publisher
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class PublisherAttribute : Attribute
    {
        /// <summary>
        /// Publisher name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Publisher website
        /// </summary>
        public string Website { get; set; }

        /// <summary>
        /// Publisher support
        /// </summary>
        public string Support { get; set; }
    }

    /// <summary>
    /// A plug-in that the marked plug-in requires
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class PluginRequiresAttribute : Attribute
    {
        /// <summary>
        /// Required plug-in id
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Required plug-in version
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// Whether the required plug-in may be resolved at run time
        /// </summary>
        public bool AllowDynamicResolving { get; set; }
    }

    /// <summary>
    /// Types that the plug-in's dependencies expose
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class DependencyKnownTypesAttribute : Attribute
    {
        /// <summary>
        /// The known types
        /// </summary>
        public DependencyKnownTypesAttribute(params Type[] types)
        {
        }
    }
}

namespace Torritix.Client.Framework.Common.PluginConditions
{
    /// <summary>
    /// A plug-in's condition
    /// </summary>
    public class PluginCondition
    {
    }

    /// <summary>
    /// The condition of a running plug-in
    /// </summary>
    public class PluginRunningCondition : PluginCondition
    {
    }
}

namespace DCF.Interfaces
{
    /// <summary>
    /// How a plug-in is resolved
    /// </summary>
    public enum PluginResolution
    {
        /// <summary>
        /// The plug-in is required
        /// </summary>
        RequiresPlugin
    }

    /// <summary>
    /// The plug-ins that started
    /// </summary>
    public class PluginsStartedEventArgs : EventArgs
    {
        /// <summary>
        /// The plug-ins that started
        /// </summary>
        public IEnumerable<Torritix.Client.Framework.Interfaces.IFrameworkPlugin> ChangedPlugins { get; init; }
    }
}
