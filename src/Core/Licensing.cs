/*
 * Deactivates the product licence in two places and keeps the credentials this needs in the
 * settings store. LicensingService reads the stored ECP credentials through
 * SettingsLicensingCredentialStorage and has LicenseHandler send an encrypted deactivation request
 * to the licence server. It then has ThriftProvisioningServiceApi send the stored provisioning
 * session to the provisioning server, and both answers are read back as JSON ResponseBase objects.
 * The credential storage reaches the settings through the storage provider's container on every
 * call, and clearing a credential writes null, which removes it.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using WELVALIA.Core.Licensing;
using WELVALIA.Core.Licensing.Interfaces;
using WELVALIA.Core.Settings;
using WELVALIA.Core.Storage;
using WELVALIA.Core.Thrift;
using WELVALIA.Utilities.Network;

namespace WELVALIA.Constants {
    public static class Constants
    {
        // The real key is not known here: a placeholder.
        public const string WebServerPublicKey = "placeholder-web-server-key";
    }
}

namespace WELVALIA.Utilities {
    public static class CryptoHelper
    {
        /// <summary>
        /// Hashes the UTF-8 key with SHA-256 to get a 256-bit AES key and encrypts in CBC mode with
        /// PKCS7 padding under a fresh random IV. It returns Base64 of the IV followed by the
        /// ciphertext. For a 5-byte plaintext, 16 IV bytes plus one 16-byte padded block give 32
        /// bytes, or 44 Base64 characters, and a reader must split off the first 16 bytes as the
        /// IV.
        /// </summary>
        public static string EncryptStringToStringWithIV_Aes(string plainText, string key) {
            using var aes = Aes.Create();
            aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(key));
            return Convert.ToBase64String([.. aes.IV, .. aes.EncryptCbc(Encoding.UTF8.GetBytes(plainText), aes.IV)]);
        }
    }
}

namespace WELVALIA.Core {
    public class ESAProductLicInfo
    {
        public string Product { get; } = "ESA";
        public string Version { get; } = "3";
    }

    public class ESAUnitsInfo
    {
        /// <summary>
        /// Has no setter or initializer, so every instance reports 0 units in the deactivation
        /// request.
        /// </summary>
        public int Units { get; }
    }

    public record ECP3Info(string ECPHost, int ECPPort, string WebServerPublicKey);
}

namespace WELVALIA.Core.Licensing.Interfaces {
    public class ResponseBase
    {
        public enum Types { Success, Error }

        public Types Type { get; set; }
        public string Error { get; set; }
    }
}

namespace WELVALIA.Core.Licensing {
    public class SettingsLicensingCredentialStorage
    {
        public const string EcpCredentialsSetting = "LicensingEcpCredentials";
        public const string ProvisioningSessionSetting = "LicensingProvisioningSession";

        private readonly IStorageProvider storageProvider;

        public SettingsLicensingCredentialStorage(IStorageProvider storageProvider) {
            this.storageProvider = storageProvider;
        }

        private ISettingsProvider Settings => storageProvider.Container.SettingsProvider;

        public string GetEcpCredentials() {
            return Settings.Get<string>(EcpCredentialsSetting);
        }

        public string GetProvisioningSession() {
            return Settings.Get<string>(ProvisioningSessionSetting);
        }

        /// <summary>
        /// The null passes unchanged through the JSON and Base64 layers, and the directory helper
        /// then removes the attribute, so a later GetEcpCredentials returns null.
        /// </summary>
        public void Clear_ECP() {
            Settings.Set<string>(EcpCredentialsSetting, null);
        }

        public void Clear_Provisioning() {
            Settings.Set<string>(ProvisioningSessionSetting, null);
        }
    }

    public class ProvisioningSessionProvider
    {
        private readonly SettingsLicensingCredentialStorage credentialStorage;

        public ProvisioningSessionProvider(SettingsLicensingCredentialStorage credentialStorage) {
            this.credentialStorage = credentialStorage;
        }

        public string GetSession() {
            return credentialStorage.GetProvisioningSession();
        }
    }

    public class LicenseHandler
    {
        private readonly ESAProductLicInfo productLicInfo;
        private readonly ECP3Info ecpInfo;
        private readonly ESAUnitsInfo unitsInfo;
        private readonly Func<string, string, string> encrypt;

        public LicenseHandler(ESAProductLicInfo productLicInfo, ECP3Info ecpInfo, ESAUnitsInfo unitsInfo, Func<string, string, string> encrypt) {
            this.productLicInfo = productLicInfo;
            this.ecpInfo = ecpInfo;
            this.unitsInfo = unitsInfo;
            this.encrypt = encrypt;
        }

        public ResponseBase Deactivate(string ecpCredentials) {
            // The request carries the product, units and credentials. It is encrypted with the key
            // held in ecpInfo before sending, while the reply is parsed as plain JSON.
            var request = JsonSerializer.Serialize(new { Action = "deactivate", Product = productLicInfo, Units = unitsInfo, Credentials = ecpCredentials });
            var answer = RemoteServers.Send(ecpInfo.ECPHost + ":" + ecpInfo.ECPPort, encrypt(request, ecpInfo.WebServerPublicKey));
            return JsonSerializer.Deserialize<ResponseBase>(answer);
        }
    }

    public class LicensingService
    {
        private readonly ThriftProvisioningServiceApi provisioningServiceApi;
        private readonly SettingsLicensingCredentialStorage credentialStorage;
        private readonly LicenseHandler licenseHandler;

        public LicensingService(ThriftProvisioningServiceApi provisioningServiceApi, SettingsLicensingCredentialStorage credentialStorage, IStorageProvider storageProvider, LicenseHandler licenseHandler) {
            this.provisioningServiceApi = provisioningServiceApi;
            this.credentialStorage = credentialStorage;
            this.licenseHandler = licenseHandler;
        }

        /// <summary>
        /// Treats the licence as activated whenever ECP credentials are stored; checkOnline does
        /// not change the result.
        /// </summary>
        public bool IsActivatedInternal(bool checkOnline) {
            return credentialStorage.GetEcpCredentials() != null;
        }

        public ResponseBase Deactivate() {
            var licenseResult = licenseHandler.Deactivate(credentialStorage.GetEcpCredentials());
            // Runs whatever the licence server answered, so both servers are always asked to
            // deactivate.
            var provisioningResult = provisioningServiceApi.Deactivate();
            // A licence Error takes precedence, so a provisioning error is returned only when the
            // licence step did not fail.
            return licenseResult.Type == ResponseBase.Types.Error ? licenseResult : provisioningResult;
        }
    }
}

namespace WELVALIA.Core.Thrift {
    public class ThriftProvisioningServiceApi
    {
        private readonly string url;
        private readonly ProvisioningSessionProvider sessionProvider;

        public ThriftProvisioningServiceApi(string url, ProvisioningSessionProvider sessionProvider) {
            this.url = url;
            this.sessionProvider = sessionProvider;
        }

        public ResponseBase Deactivate() {
            var request = JsonSerializer.Serialize(new { Action = "deactivate", Session = sessionProvider.GetSession() });
            return JsonSerializer.Deserialize<ResponseBase>(RemoteServers.Send(url, request));
        }
    }
}
