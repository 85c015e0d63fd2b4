/*
 * Declares the directory-backed storage and data types that a StorageContainer is built from, each
 * taking its collaborators through the constructor: most take a DomainHelper, several take a cache
 * flag, and some take the settings provider or realm storage. The user storages share
 * IUserStorage, so CachingAdUserStorage and AdUserStorageMerged can be stacked over other user
 * storages.
 */
using WELVALIA.Core.Realms.Storage;
using WELVALIA.Core.Settings;
using WELVALIA.Core.Users;
using WELVALIA.Utilities.Network;

namespace WELVALIA.Core.DataVersion {
    public class ActiveDirectoryDataVersion
    {
        public ActiveDirectoryDataVersion(ISettingsProvider settingsProvider) { }
    }
}

namespace WELVALIA.Core.EsaGroups {
    public class AdEsaGroups
    {
        public AdEsaGroups(DomainHelper domainHelper) { }
    }
}

namespace WELVALIA.Core.UserProperties {
    public class AdUserProperties
    {
        public AdUserProperties(DomainHelper domainHelper) { }
    }
}

namespace WELVALIA.Core.Groups {
    public class AdGroups
    {
        public AdGroups(DomainHelper domainHelper, IRealmStorage realmStorage) { }
    }
}

namespace WELVALIA.Core.Servers.Storage {
    public class AdServerStorage
    {
    }
}

namespace WELVALIA.Core.HardTokens.Storage {
    public interface IHardTokenStorage { }

    public class AdHardTokenStorage : IHardTokenStorage
    {
        public AdHardTokenStorage(DomainHelper domainHelper, bool useCache) { }
    }
}

namespace WELVALIA.Core.Mrk.Storage {
    public interface IMrkStorage { }

    public class AdMrkStorage : IMrkStorage
    {
        public AdMrkStorage(DomainHelper domainHelper, bool useCache) { }
    }
}

namespace WELVALIA.Core.Offline.OfflineCacheState.Storage {
    public interface IOcsStorage { }

    public class AdOcsStorage : IOcsStorage
    {
        public AdOcsStorage(DomainHelper domainHelper, bool useCache) { }
    }
}

namespace WELVALIA.Core.Users {
    public interface IUserStorage { }
}

namespace WELVALIA.Core.Users.AD {
    /// <summary>
    /// Carries the names of the directory attributes that hold a user's mobile number, email and
    /// display name. CoreSettingsAccess supplies these names and falls back to mobile, mail and
    /// displayName when no setting is stored.
    /// </summary>
    public class AdUserStorageKeys
    {
        public AdUserStorageKeys(string mobileNumberAttribute, string emailAttribute, string displaynameAttribute) { }
    }

    public class AdUserStorage : IUserStorage
    {
        public AdUserStorage(DomainHelper domainHelper, AdUserStorageKeys storageKeys, ISettingsProvider settingsProvider) { }
    }

    public class CachingAdUserStorage : IUserStorage
    {
        public CachingAdUserStorage(IUserStorage userStorage) { }
    }

    /// <summary>
    /// The first argument is the directory user storage and the second is the JSON one. Both have
    /// the same type, so swapping them still compiles but gives each storage the other's role.
    /// </summary>
    public class AdUserStorageMerged : IUserStorage
    {
        public AdUserStorageMerged(IUserStorage activeDirectoryUserStorage, IUserStorage jsonUserStorage) { }
    }
}

namespace WELVALIA.Core.Users.Json {
    public class AdCustomUserStorage : IUserStorage
    {
        public AdCustomUserStorage(DomainHelper domainHelper, bool useCache, ISettingsProvider settingsProvider, IRealmStorage realmStorage) { }
    }
}
