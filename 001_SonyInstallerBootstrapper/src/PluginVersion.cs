/*
 * Holds a single static read-only version string for the plugin.
 */
namespace Sony.InstallerBootstrapper
{
    public class PluginVersion
    {
        public static readonly string version = "3.0.2.697";

    }
}
