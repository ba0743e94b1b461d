using System.Collections.Generic;
using System.Configuration;
using System.Reflection;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SELDELOR.Genie.Tests
{
    /// <summary>
    /// Sets the appSettings that a program's App.config would hold, in this test process. Mono's
    /// configuration system loads the file once, so the loaded section is changed in place.
    /// </summary>
    public static class TestSettings
    {
        public static void Set(IDictionary<string, string> settings)
        {
            const BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;
            var system = typeof(ConfigurationManager).GetField("configSystem", flags).GetValue(null);
            var configuration = (Configuration)system.GetType().GetProperty("Configuration", flags).GetValue(system);
            foreach (var pair in settings)
            {
                configuration.AppSettings.Settings.Remove(pair.Key);
                configuration.AppSettings.Settings.Add(pair.Key, pair.Value);
            }
        }
    }
}
