using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Google.Play.Games.OmahaInteg
{
    public sealed class ApValue
    {
        private const string NoEmulatorIdentifier = "no_emulator";
        private const string EcsPrefix = "ecs=";
        private const string LegacyAutoUpdateDisabledPrefix = "noupdate-";
        private const string AutoUpdateDisabledPrefix = "aud-";
        private const string OemPreinstallPrefix = "oem-";
        private const char SectionDelimiter = ','; // DO NOT CHANGE!!

        private List<string> _additionalInstallDataTags; // List of additional tags (e.g., "ecs=2", "no_emulator")

        // Hidden constructor, use FromRawAp() or Clone() to create instances.
        private ApValue() { }

        public bool IsAutoUpdateEnabled { get; set; } // Maps to "aud-" and "noupdate-" tags.
        public bool IsOemPreinstall { get; set; } // Maps to "oem-" tag.
        public string Cohort { get; set; } // The cohort section.
        public string InstallParams { get; set; } // The install params section.

        public bool IsAutoUpdateDisabledLegacy { get; set; } // Maps to "noupdate-" tag.

        public InstallVariant InstallVariant { get; set; }

        public EmulatorConversionState EcsState { get; set; }

        // The string representation of all additional install data tags. (Format: "<tag1>,<tag2>,...")
        public string AdditionalInstallData
        {
            get { return _additionalInstallDataTags == null ? null : string.Join("" + SectionDelimiter, _additionalInstallDataTags); }
            set {
                List<string> newList = value == null ? null : value.Split(new[] { SectionDelimiter }, StringSplitOptions.RemoveEmptyEntries).ToList();
                if (newList == null || newList.Count <= 0)
                {
                    _additionalInstallDataTags = newList;
                    return;
                }

                // Intercept some special tags as we load from string.
                if (newList.Remove(NoEmulatorIdentifier))
                {
                    InstallVariant = InstallVariant.NoEmulator; // Parse and populate main property. (and do not store "no_emulator" in _additionalInstallDataTags)
                }

                string ecsTag = newList.FirstOrDefault(t => t.StartsWith(EcsPrefix));
                if (ecsTag != null)
                {
                    if (int.TryParse(ecsTag.Substring(EcsPrefix.Length), out int ecsValue))
                    {
                        EcsState = (EmulatorConversionState)ecsValue; // Parse and populate main property...
                    }
                    newList.Remove(ecsTag); // ...and do not store "ecs=N" in _additionalInstallDataTags!
                }

                _additionalInstallDataTags = newList;
            }
        }

        // Parses a raw "ap" value retrieved from the registry.
        public static ApValue FromRawAp(string rawAp)
        {
            ApValue info = new ApValue();

            int indexOfFirstComma = rawAp.IndexOf(SectionDelimiter);
            string cohortSection;

            if (indexOfFirstComma == -1)
            {
                cohortSection = rawAp;
            }
            else
            {
                cohortSection = rawAp.Substring(0, indexOfFirstComma);
                int indexOfLastComma = rawAp.LastIndexOf(SectionDelimiter);

                // Grab install_params - i.e., "install params" or "install parameters" aka "ap install params":
                // its semantics are extremely murky to us, so we aim to preserve it.
                info.InstallParams = rawAp.Substring(indexOfLastComma + 1);

                // Grab AdditionalInstallData tags - i.e., all zero-or-more "key=value" assignment string values:
                info.AdditionalInstallData = (indexOfFirstComma == indexOfLastComma) ? null : rawAp.Substring(indexOfFirstComma + 1, (indexOfLastComma - 1) - indexOfFirstComma);
            }

            // Parse cohort section, and grab cohort value string - i.e.,  no-updates, oem_preinstall, and actual cohort "value name":
            bool autoUpdateDisabled = TryTrimPrefix(ref cohortSection, AutoUpdateDisabledPrefix);
            bool legacyAutoUpdateDisabled = TryTrimPrefix(ref cohortSection, LegacyAutoUpdateDisabledPrefix);
            bool oemPreinstall = TryTrimPrefix(ref cohortSection, OemPreinstallPrefix);

            info.IsAutoUpdateEnabled = !(autoUpdateDisabled || legacyAutoUpdateDisabled);
            info.IsAutoUpdateDisabledLegacy = legacyAutoUpdateDisabled;
            info.IsOemPreinstall = oemPreinstall;
            info.Cohort = cohortSection; // May be empty string, but never null.

            return info;
        }

        private static bool TryTrimPrefix(ref string cohortSection, string prefix)
        {
            if (!cohortSection.StartsWith(prefix)) return false;

            cohortSection = cohortSection.Substring(prefix.Length);
            return true;
        }

        // Re-composes the raw "ap" value for writing to to the registry.
        public string ToRawAp()
        {
            StringBuilder sb = new StringBuilder();

            if (!IsAutoUpdateEnabled) { sb.Append(AutoUpdateDisabledPrefix); }
            if (IsOemPreinstall) { sb.Append(OemPreinstallPrefix); }

            sb.Append(Cohort);

            string additionalInstallData = GetCombinedAdditionalInstallData();
            if (additionalInstallData != null)
            {
                sb.Append(SectionDelimiter);
                sb.Append(additionalInstallData);
                sb.Append(SectionDelimiter);
                sb.Append(InstallParams);
            }
            else if (InstallParams != null)
            {
                sb.Append(SectionDelimiter);
                sb.Append(InstallParams);
            }

            return sb.ToString();
        }

        // Joins _additionalInstallDataTags (List<String>) with tags from main property - e.g., "ecs=", "no_emulator".
        private string GetCombinedAdditionalInstallData()
        {
            bool hasOmahaNoEmulatorData = (InstallVariant == InstallVariant.NoEmulator || EcsState != default(EmulatorConversionState));

            if (_additionalInstallDataTags == null && !hasOmahaNoEmulatorData) return null;

            // Stitch together these 2 distinct sources: _additionalInstallDataTags and main-property-driven tags:
            List<string> tags = new List<string>();
            if (InstallVariant == InstallVariant.NoEmulator)
            {
                tags.Add(NoEmulatorIdentifier);
            }
            if (EcsState != default(EmulatorConversionState))
            {
                tags.Add($"{EcsPrefix}{(int)EcsState}");
            }
            if (_additionalInstallDataTags != null)
            {
                tags.AddRange(_additionalInstallDataTags);
            }
            return tags.Count > 0 ? string.Join("" + SectionDelimiter, tags) : string.Empty;
        }

        public ApValue Clone()
        {
            return FromRawAp(ToRawAp());
        }
    }
}
