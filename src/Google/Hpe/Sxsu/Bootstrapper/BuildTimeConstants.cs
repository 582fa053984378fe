/*
 * Holds fixed build-flavour switches and values as constants; with every flag false, any branch on
 * them is settled at build time.
 */
namespace Google.Hpe.Sxsu.Bootstrapper {
  // Build-time constants.
  internal static class BuildTimeConstants {
    // Set to true for internal engineering builds.
    internal const bool IsEngLocal = false;

    // Set to true for internal builds.
    internal const bool IsInternalBuild = false;

    // Set to true for the Nexus channel.
    internal const bool IsNexus = false;

    internal const string ApplicationSuffix = "";

    internal static readonly string FlatHomeDir;
  }
}
