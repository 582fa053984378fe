namespace Google.Play.Games.OmahaInteg
{
    public sealed class OmahaConstants
    {
        // Error for an install and one possible details/related code:
        public const int GoopdateinstallEInstallerFailed = -2147219198; // One of our installers cannot install properly.

        // "The component is already in-use".
        public const int GoopdateEAppUsingExternalUpdater = -1606219747;
    }
}
