/*
 * Gives the plug-in one static point for the host's operation service, read through to the host's
 * own static on each access, and a Serilog file logger created once.
 */
using Resto.Front.Api;
using Serilog;
using System.IO;

namespace UniversalCommunicatorPlugin.App.Helpers
{
    internal static class PluginContext
    {
        public static IOperationService Operations => Resto.Front.Api.PluginContext.Operations;

        /// <summary>Writes to UniversalCommunicatorPlugin.log beside the plug-in's assembly.</summary>
        public static ILogger Logger { get; } = new LoggerConfiguration()
            .WriteTo.File(Path.Combine(Path.GetDirectoryName(typeof(PluginContext).Assembly.Location), "UniversalCommunicatorPlugin.log"))
            .CreateLogger();
    }
}
