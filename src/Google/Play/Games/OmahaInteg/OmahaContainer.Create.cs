/*
 * Builds the chain of updater COM objects for one app: the machine-level web object, then an app
 * bundle made from it, then the first app in that bundle after addApp has filled it, and, when a
 * command name is given, that app's command. Each step is checked for null before the next uses
 * it. On any exception, the objects made so far are released and the exception is rethrown, so a
 * caller gets either a complete container or no container at all.
 */
using System;
using GoogleUpdate3Lib;

namespace Google.Play.Games.OmahaInteg
{
    // Creates the updater's COM objects for one app, and optionally one of its commands.
    internal partial class OmahaContainer
    {
        // The system-level class of the updater's web object.
        private static readonly Guid GoogleUpdate3WebMachineClassId =
            new Guid("8A1D4361-2C08-4700-A351-3EAA9CBFF5E4");

        /// <summary>
        /// addApp must put at least one app into the bundle, because index 0 is read afterwards;
        /// when commandName is null the container holds no command object.
        /// </summary>
        private static OmahaContainer Create(Action<IAppBundleWeb> addApp, string commandName = null)
        {
            // Declared before the try so the catch can release them; any object not yet reached is
            // still null there.
            IGoogleUpdate3Web googleUpdate3Object = null;
            IAppBundleWeb appBundleObject = null;
            IAppWeb appObject = null;
            IAppCommandWeb appCommandObject = null;
            try
            {
                // Passing true makes GetTypeFromCLSID throw when the class is not registered,
                // instead of returning null.
                googleUpdate3Object = (IGoogleUpdate3Web)Activator.CreateInstance(
                    Type.GetTypeFromCLSID(GoogleUpdate3WebMachineClassId, true));
                CheckNotNull(googleUpdate3Object, "Could not create the updater's web object.");
                appBundleObject = (IAppBundleWeb)googleUpdate3Object.createAppBundleWeb();
                CheckNotNull(appBundleObject, "Could not create an app bundle.");
                appBundleObject.initialize();
                addApp(appBundleObject);
                appObject = (IAppWeb)appBundleObject[0];
                CheckNotNull(appObject, "Could not get the app from the bundle.");
                if (commandName != null)
                {
                    appCommandObject = (IAppCommandWeb)appObject[commandName];
                    CheckNotNull(appCommandObject, $"Could not get the app command {commandName}.");
                }
                return new OmahaContainer(googleUpdate3Object, appBundleObject, appObject, appCommandObject);
            }
            catch
            {
                // Releases whatever was created so far, as Dispose does.
                new OmahaContainer(googleUpdate3Object, appBundleObject, appObject, appCommandObject).Dispose();
                // A bare throw keeps the original exception and its stack trace.
                throw;
            }
        }
    }
}
