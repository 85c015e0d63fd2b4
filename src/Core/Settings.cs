using System.Text;
using System.Text.Json;
using WELVALIA.Core.Settings;
using WELVALIA.Utilities.Network;

namespace WELVALIA.Core.Settings {
    public interface ISettingsStorage
    {
        string Read(string key);
        void Write(string key, string value);
    }

    public class ActiveDirectorySettingsStorage : ISettingsStorage
    {
        private readonly DomainHelper domainHelper;

        public ActiveDirectorySettingsStorage(DomainHelper domainHelper) {
            this.domainHelper = domainHelper;
        }

        public string Read(string key) {
            return domainHelper.GetAttribute(key);
        }

        public void Write(string key, string value) {
            domainHelper.SetAttribute(key, value);
        }
    }

    public class ObfuscatedSettingStorage : ISettingsStorage
    {
        private readonly ISettingsStorage storage;

        public ObfuscatedSettingStorage(ISettingsStorage storage) {
            this.storage = storage;
        }

        public string Read(string key) {
            var value = storage.Read(key);
            // Throws FormatException when the stored value is not valid Base64, for example one
            // written without this wrapper.
            return value == null ? null : Encoding.UTF8.GetString(Convert.FromBase64String(value));
        }

        public void Write(string key, string value) {
            storage.Write(key, value == null ? null : Convert.ToBase64String(Encoding.UTF8.GetBytes(value)));
        }
    }

    public interface ISettingsProvider
    {
        T Get<T>(string key, T defaultValue = default);
        void Set<T>(string key, T value);
    }

    public class JsonSettingsProvider : ISettingsProvider
    {
        private readonly ISettingsStorage storage;

        public JsonSettingsProvider(ISettingsStorage storage) {
            this.storage = storage;
        }

        public T Get<T>(string key, T defaultValue = default) {
            var json = storage.Read(key);
            // Only a missing value yields defaultValue; any stored JSON is deserialized as T,
            // whatever the default is.
            return json == null ? defaultValue : JsonSerializer.Deserialize<T>(json);
        }

        public void Set<T>(string key, T value) {
            // Storing the string kept writes the JSON text "kept" with its quotes, which the
            // Base64 layer stores as ImtlcHQi.
            storage.Write(key, value == null ? null : JsonSerializer.Serialize(value));
        }
    }
}

namespace WELVALIA.Core.SettingsAccess {
    public class CoreSettingsAccess
    {
        private readonly ISettingsProvider settingsProvider;

        public CoreSettingsAccess(ISettingsProvider settingsProvider) {
            this.settingsProvider = settingsProvider;
        }

        public string GetMobileNumberAttribute() {
            return settingsProvider.Get("MobileNumberAttribute", "mobile");
        }

        public string GetEmailAttribute() {
            return settingsProvider.Get("EmailAttribute", "mail");
        }

        public string GetDisplaynameAttribute() {
            return settingsProvider.Get("DisplaynameAttribute", "displayName");
        }
    }
}
