/*
 * Runs the program's entry point in-process with given arguments, capturing console output,
 * against a directory file in the temp folder. The tests check the usage, unknown-parameter and
 * licence-cleanup paths.
 */
using WELVALIA.Core.Licensing;
using WELVALIA.Core.Settings;
using WELVALIA.Utilities.Network;
using Xunit;

namespace WELVALIA.CleanupUtility.Tests {
    public class ProgramTests : IDisposable
    {
        private readonly string directoryFile = Path.GetTempFileName();
        private readonly JsonSettingsProvider settings;

        public ProgramTests() {
            // GetTempFileName creates the file, so it is deleted here to start each test with no
            // directory. The environment variable then points the directory helper at this path.
            File.Delete(directoryFile);
            Environment.SetEnvironmentVariable("WELVALIA_DIRECTORY", directoryFile);
            settings = new JsonSettingsProvider(new ObfuscatedSettingStorage(new ActiveDirectorySettingsStorage(new DomainHelper())));
        }

        public void Dispose() {
            File.Delete(directoryFile);
        }

        private static string Run(params string[] args) {
            var output = new StringWriter();
            Console.SetOut(output);
            // The array is wrapped once more because Invoke takes the list of entry-point
            // arguments, and args is the only one.
            typeof(DomainHelper).Assembly.EntryPoint.Invoke(null, [args]);
            return output.ToString();
        }

        [Fact]
        public void NoArgumentPrintsUsageWithoutTouchingTheDirectory() {
            Assert.StartsWith("Usage:", Run());
            Assert.False(File.Exists(directoryFile));
        }

        [Fact]
        public void OtherArgumentIsUnknownParameter() {
            // Capitalized License is rejected, so the parameter is matched case-sensitively, and
            // Done. is still printed.
            var output = Run("License");
            Assert.Contains("Unknown parameter 'License'.", output);
            Assert.DoesNotContain("Cleaning up license", output);
            Assert.EndsWith("Done." + Environment.NewLine, output);
        }

        [Fact]
        public void LicenseIsRefusedRemotelyAndClearedLocally() {
            settings.Set(SettingsLicensingCredentialStorage.EcpCredentialsSetting, "ecp-secret");
            settings.Set(SettingsLicensingCredentialStorage.ProvisioningSessionSetting, "session-secret");
            settings.Set("Other", "kept");
            // The values are stored as Base64 of their JSON, so the plain text does not appear in
            // the file.
            Assert.DoesNotContain("secret", File.ReadAllText(directoryFile));

            var output = Run("license");

            Assert.Contains("Proper deactivation failed with error request to ecp.example:443 refused", output);
            Assert.DoesNotContain("License not activated.", output);
            // Both credentials are removed even though the remote deactivation failed, while the
            // unrelated setting stays.
            Assert.Null(settings.Get<string>(SettingsLicensingCredentialStorage.EcpCredentialsSetting));
            Assert.Null(settings.Get<string>(SettingsLicensingCredentialStorage.ProvisioningSessionSetting));
            Assert.Equal("kept", settings.Get<string>("Other"));
        }

        [Fact]
        public void LicenseWithNothingStoredSaysNotActivatedAndFinishes() {
            var output = Run("license");
            Assert.Contains("License not activated.", output);
            Assert.EndsWith("Done." + Environment.NewLine, output);
        }
    }
}
