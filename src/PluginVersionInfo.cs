/*
 * Holds a version string as a compile-time constant, inlined wherever referenced.
 */
namespace ReincarnationDisplay
{
    internal static class PluginVersionInfo
    {
        public const string Version = "1.0.2";
    }
}
