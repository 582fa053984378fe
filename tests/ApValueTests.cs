/*
 * Checks how FromRawAp splits a raw ap string into auto-update and OEM flags, cohort, install
 * variant, conversion state, extra install data and params, and how ToRawAp joins them back. It
 * also checks how ApValueUtils rewrites the "ap" value under a real 64-bit HKLM key.
 */
using System;
using Google.Play.Games.OmahaInteg;
using Microsoft.Win32;
using Xunit;

namespace Bootstrapper.Tests
{
    public class ApValueTests
    {
        [Fact]
        public void ParsesAndComposesEachSection()
        {
            // A leading "aud-" clears auto update and "oem-" sets the preinstall flag; the
            // comma-separated sections then give the variant, ecs=2 (Converting), the extra data
            // and the params, and a clone composes back to the same string.
            ApValue full = ApValue.FromRawAp("aud-oem-cohort,no_emulator,ecs=2,tag=1,params");
            Assert.False(full.IsAutoUpdateEnabled);
            Assert.True(full.IsOemPreinstall);
            Assert.Equal("cohort", full.Cohort);
            Assert.Equal(InstallVariant.NoEmulator, full.InstallVariant);
            Assert.Equal(EmulatorConversionState.Converting, full.EcsState);
            Assert.Equal("tag=1", full.AdditionalInstallData);
            Assert.Equal("params", full.InstallParams);
            Assert.Equal("aud-oem-cohort,no_emulator,ecs=2,tag=1,params", full.Clone().ToRawAp());

            // The "noupdate-" prefix reads as auto update disabled and is written back as "aud-";
            // with no comma there are no params.
            ApValue legacy = ApValue.FromRawAp("noupdate-cohort");
            Assert.False(legacy.IsAutoUpdateEnabled);
            Assert.True(legacy.IsAutoUpdateDisabledLegacy);
            Assert.Null(legacy.InstallParams);
            Assert.Equal("aud-cohort", legacy.ToRawAp());

            // With only two sections, the second one is the params, the extra data stays null, and
            // ToRawAp adds no empty fields.
            ApValue paramsOnly = ApValue.FromRawAp("cohort,params");
            Assert.True(paramsOnly.IsAutoUpdateEnabled);
            Assert.Null(paramsOnly.AdditionalInstallData);
            Assert.Equal("params", paramsOnly.InstallParams);
            Assert.Equal("cohort,params", paramsOnly.ToRawAp());
        }

        [Fact]
        public void UtilsRewriteTheApValueOfAKey()
        {
            // A GUID in the key name keeps each run's key apart from the others.
            string name = @"SOFTWARE\ApValueTests\" + Guid.NewGuid();
            using (RegistryKey machine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            using (RegistryKey key = machine.CreateSubKey(name))
            {
                // A key with no "ap" value yet yields InvalidRegistryAp rather than creating one.
                Assert.Equal(ApValueUtils.ApResult.InvalidRegistryAp, ApValueUtils.SetAutoUpdateEnabled(key, false));

                key.SetValue("ap", "oem-cohort,tag=1,params");
                Assert.Equal(ApValueUtils.ApResult.Success, ApValueUtils.SetAutoUpdateEnabled(key, false));
                Assert.Equal("aud-oem-cohort,tag=1,params", key.GetValue("ap"));
                Assert.Equal(ApValueUtils.ApResult.Success, ApValueUtils.SetAutoUpdateEnabled(key, true));
                Assert.Equal("oem-cohort,tag=1,params", key.GetValue("ap"));

                // With false, only the "oem-" prefix is dropped; with true, the params are cleared
                // too, leaving a trailing comma.
                Assert.Equal(ApValueUtils.ApResult.Success, ApValueUtils.RemoveInstallParamsAndClearOemPresinstall(false, key));
                Assert.Equal("cohort,tag=1,params", key.GetValue("ap"));
                Assert.Equal(ApValueUtils.ApResult.Success, ApValueUtils.RemoveInstallParamsAndClearOemPresinstall(true, key));
                Assert.Equal("cohort,tag=1,", key.GetValue("ap"));

                // A read, a change and a write through ReadAp and WriteApValue adds the "oem-"
                // prefix back.
                Assert.Equal(ApValueUtils.ApResult.Success, ApValueUtils.ReadAp(key, out ApValue apValue));
                apValue.IsOemPreinstall = true;
                Assert.Equal(ApValueUtils.ApResult.Success, ApValueUtils.WriteApValue(key, apValue));
                Assert.Equal("oem-cohort,tag=1,", key.GetValue("ap"));
                machine.DeleteSubKeyTree(name);
            }
        }
    }
}
