/*
 * Defines the container of storages a run works on and the provider that builds it.
 * StorageProvider calls the container factory once, in its constructor, and hands out that same
 * container afterwards. Consumers such as SettingsLicensingCredentialStorage reach the settings
 * provider through it.
 */
using WELVALIA.Core.DataVersion;
using WELVALIA.Core.EsaGroups;
using WELVALIA.Core.Groups;
using WELVALIA.Core.HardTokens.Storage;
using WELVALIA.Core.Mrk.Storage;
using WELVALIA.Core.Offline.OfflineCacheState.Storage;
using WELVALIA.Core.Realms.Storage;
using WELVALIA.Core.Servers.Storage;
using WELVALIA.Core.Services;
using WELVALIA.Core.Settings;
using WELVALIA.Core.UserProperties;
using WELVALIA.Core.Users;
using WELVALIA.Services.Interfaces;

namespace WELVALIA.Services.Interfaces {
    /// <summary>
    /// Each of these enums has a single member, so the only choices are ActiveDirectory, Net_Bios
    /// and CacheManagerOnly.
    /// </summary>
    public enum IntegrationMode { ActiveDirectory }
}

namespace WELVALIA.Services.Interfaces.ApiDTOs {
    public enum RealmNameMode { Net_Bios }
}

namespace WELVALIA.Core.Services {
    public enum InitializationType { CacheManagerOnly }
}

namespace WELVALIA.Core.Storage {
    public interface IStorageProvider
    {
        StorageContainer Container { get; }
    }

    public class StorageProvider : IStorageProvider
    {
        public StorageProvider(Func<StorageContainer> createContainer, IntegrationMode integrationMode, bool useCredentials, string userName, string password, InitializationType initializationType) {
            // The factory runs before the constructor returns, so any failure while building the
            // storages surfaces when the provider is created.
            Container = createContainer();
        }

        public StorageContainer Container { get; }
    }

    public class StorageContainer
    {
        public StorageContainer(IUserStorage userStorage, ISettingsProvider settingsProvider, IHardTokenStorage hardTokenStorage, IMrkStorage mrkStorage, IOcsStorage ocsStorage,
            IRealmStorage realmStorage, ActiveDirectoryDataVersion dataVersion, AdEsaGroups esaGroups, AdUserProperties userProperties, AdGroups groups, AdServerStorage serverStorage) {
            SettingsProvider = settingsProvider;
        }

        public ISettingsProvider SettingsProvider { get; }
    }
}
