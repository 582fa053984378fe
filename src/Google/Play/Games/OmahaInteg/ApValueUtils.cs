/*
 * Reads the "ap" string value from a client-state registry key into an ApValue and writes edited
 * values back as ApResult codes rather than exceptions. The two editing helpers first go through
 * ReadAp, pass any failed read result back unchanged, and skip SetValue when nothing would change.
 */
using Microsoft.Win32;

namespace Google.Play.Games.OmahaInteg
{
    public static class ApValueUtils
    {
        /// <summary>
        /// InvalidRegistryAp means the value is missing or is not a string; FailedReading means the
        /// registry call itself threw.
        /// </summary>
        public enum ApResult
        {
            Success,
            InvalidRegistryAp,
            FailedReading,
            FailedWriting,
        }

        private const string ApValueKeyName = "ap";

        public static ApResult ReadAp(RegistryKey omahaClientStateKey, out ApValue apValue)
        {
            apValue = null;

            string rawAp;
            try
            {
                // GetValue gives null for a missing name, so this one type test rejects both
                // missing and non-string values.
                if (!(omahaClientStateKey.GetValue(ApValueKeyName) is string registryAp))
                {
                    return ApResult.InvalidRegistryAp;
                }

                rawAp = registryAp;
            }
            catch
            {
                return ApResult.FailedReading;
            }

            // Parsing sits outside the try, so only registry exceptions become FailedReading.
            apValue = ApValue.FromRawAp(rawAp);
            return ApResult.Success;
        }

        public static ApResult WriteApValue(RegistryKey omahaClientStateKey, ApValue apValue)
        {
            try
            {
                omahaClientStateKey.SetValue(ApValueKeyName, apValue.ToRawAp());
                return ApResult.Success;
            }
            catch
            {
                return ApResult.FailedWriting;
            }
        }

        public static ApResult SetAutoUpdateEnabled(RegistryKey omahaClientStateKey, bool isAutoUpdateEnabled)
        {
            ApResult readApResult = ReadAp(omahaClientStateKey, out ApValue apValue);
            if (readApResult != ApResult.Success) return readApResult;

            if (isAutoUpdateEnabled == apValue.IsAutoUpdateEnabled)
            {
                return ApResult.Success; // No change...no need to bother writing.
            }

            try
            {
                // ToRawAp writes only the "aud-" prefix, so re-enabling a value read as
                // "noupdate-stable" leaves the cohort section as plain "stable".
                apValue.IsAutoUpdateEnabled = isAutoUpdateEnabled;
                omahaClientStateKey.SetValue(ApValueKeyName, apValue.ToRawAp());
                return ApResult.Success;
            }
            catch
            {
                return ApResult.FailedWriting;
            }
        }

        public static ApResult RemoveInstallParamsAndClearOemPresinstall(bool removeInstallParams, RegistryKey omahaClientStateKey)
        {
            ApResult readApResult = ReadAp(omahaClientStateKey, out ApValue apValue);
            if (readApResult != ApResult.Success) return readApResult;

            // The write is skipped only when no params must go (not requested, or already null or
            // empty) and the OEM flag is already clear.
            if ((!removeInstallParams || string.IsNullOrEmpty(apValue.InstallParams)) && !apValue.IsOemPreinstall)
            {
                return ApResult.Success; // Skip useless write: no change to make, at all!
            }

            try
            {
                if (removeInstallParams)
                {
                    // With other install data tags present, ToRawAp still writes the two-comma
                    // form, so the value then ends in an empty last section.
                    apValue.InstallParams = null;
                }

                apValue.IsOemPreinstall = false;
                omahaClientStateKey.SetValue(ApValueKeyName, apValue.ToRawAp());
                return ApResult.Success;
            }
            catch
            {
                return ApResult.FailedWriting;
            }
        }
    }
}
