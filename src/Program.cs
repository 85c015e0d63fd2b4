/*
 * Command-line tool that removes stored license credentials. Main sets up console logging, checks
 * the argument and calls Init, which builds an Active Directory-backed storage provider. Init
 * stores a domain helper and the provider in static fields. The storage-building methods read that
 * helper, and CleanupLicense uses the provider. CleanupLicense first tries a normal deactivation
 * through the licensing service, then clears the stored credentials whether or not that worked.
 * Init must run before CleanupLicense, because both the credential storage and the container
 * factory depend on the static fields it sets.
 */
using WELVALIA.Core;
using WELVALIA.Core.DataVersion;
using WELVALIA.Core.EsaGroups;
using WELVALIA.Core.Groups;
using WELVALIA.Core.HardTokens.Storage;
using WELVALIA.Core.Licensing;
using WELVALIA.Core.Mrk.Storage;
using WELVALIA.Core.Offline.OfflineCacheState.Storage;
using WELVALIA.Core.Realms;
using WELVALIA.Core.Realms.Storage;
using WELVALIA.Core.Servers.Storage;
using WELVALIA.Core.Services;
using WELVALIA.Core.Settings;
using WELVALIA.Core.SettingsAccess;
using WELVALIA.Core.Storage;
using WELVALIA.Core.Thrift;
using WELVALIA.Core.UserProperties;
using WELVALIA.Core.Users;
using WELVALIA.Core.Users.AD;
using WELVALIA.Core.Users.Json;
using WELVALIA.Utilities;
using WELVALIA.Utilities.Network;
using WELVALIA.Utilities.Realms;
using NLog;
using NLog.Config;
using NLog.Targets;
using System;
using System.Threading.Tasks;

namespace WELVALIA.CleanupUtility {
    class Program
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Shared by every storage factory below and assigned only in Init, so any factory that
        /// runs before Init would get null.
        /// </summary>
        private static DomainHelper esaDomainHelper;
        private static IStorageProvider esaProvider;

        /// <summary>
        /// Sends Debug through Fatal to the console, so Trace messages are dropped.
        /// </summary>
        private static void ConfigureLogging()
        {
            var config = new LoggingConfiguration();
            var console = new ConsoleTarget("logconsole");
            config.AddRule(LogLevel.Debug, LogLevel.Fatal, console);
            LogManager.Configuration = config;
        }
        
        static void Main(string[] args) {
            ConfigureLogging();

            // Only args[0] is read and any further arguments are ignored. With no arguments the
            // tool prints usage and returns before Init, so no storage is built.
            if (args.Length == 0) {
                Console.WriteLine("Usage: WELVALIA.CleanupUtility.exe <what_to_clean>. <what_to_clean> can be: license (more items may be added in the future).");
                return;
            }

            Console.WriteLine("Version 3 built on 1.7.2024.");
            // Init runs before the argument is checked, so the AD-backed provider is built even
            // when the parameter turns out to be unknown.
            Init();

            if (args[0] == "license") {
                CleanupLicense();
            } else {
                Console.WriteLine("Unknown parameter '" + args[0] + "'.");
            }

            Console.WriteLine("Done.");
        }

        private static void CleanupLicense() {
            Logger.Info("Cleaning up license...");

            // Created outside the try blocks so the clearing step further down can still use it
            // when building the service or deactivating throws.
            var credentialStorage = new SettingsLicensingCredentialStorage(esaProvider);

            // The outer catch handles failures while building the API client and service. The
            // inner catch handles failures in the activation check and in deactivation. Both log
            // and carry on to the clearing step.
            try {
                var provisioningServiceApi = new ThriftProvisioningServiceApi("https://provisioning.example/thrift/api/", new ProvisioningSessionProvider(credentialStorage));

                var productLicInfo = new ESAProductLicInfo();
                var ecpInfo = new ECP3Info(ECPHost: "ecp.example", ECPPort: 443, WebServerPublicKey: Constants.Constants.WebServerPublicKey);
                var unitsInfo = new ESAUnitsInfo();
                var licensingService = new LicensingService(provisioningServiceApi, credentialStorage, esaProvider, new LicenseHandler(productLicInfo, ecpInfo, unitsInfo, CryptoHelper.EncryptStringToStringWithIV_Aes));

                try {
                    // This check only adds a log line; deactivation is attempted whether or not it
                    // reports activation.
                    if (!licensingService.IsActivatedInternal(false)) {
                        Logger.Info("License not activated.");
                    }

                    var result = licensingService.Deactivate();
                    if (result.Type == WELVALIA.Core.Licensing.Interfaces.ResponseBase.Types.Error) {
                        Logger.Error("Proper deactivation failed with error " + result.Error + ", proceeding anyway.");
                    }
                }
                catch (Exception ex) {
                    Logger.Error("Proper deactivation failed with exception " + ex.Message + ", proceeding anyway.");
                }
            }
            catch (Exception ex) {
                Logger.Error("Unexpected exception before cleanup " + ex.Message + ", proceeding anyway.");
            }

            // Both clears share one try, so if Clear_ECP throws, Clear_Provisioning does not run
            // and only the exception message is logged.
            try {
                credentialStorage.Clear_ECP();
                credentialStorage.Clear_Provisioning();
            }
            catch (Exception ex) {
                Logger.Error("Unexpected exception " + ex.Message + " during cleanup.");
            }
            
            Logger.Info("Done Cleaning up license.");
        }
        
        private static void Init() {
            // The helper is assigned first because CreateAdStorageContainer and every storage it
            // builds read esaDomainHelper.
            esaDomainHelper = new DomainHelper().SetDomainControllers(null);
            // The provider gets the container factory as a delegate rather than a built container.
            esaProvider = new StorageProvider(
                CreateAdStorageContainer,
                Services.Interfaces.IntegrationMode.ActiveDirectory,
                false, "", "", 
                InitializationType.CacheManagerOnly);
        }

        private static StorageContainer CreateAdStorageContainer() {
            var settingsProvider = new JsonSettingsProvider(CreateSettingsStorage());
            // These static flags are set before the realm and user storages are built, and they
            // stay set for the rest of the process.
            DomainHelper.CanDoAdReplication = true;
            StandardRealms.HasIntegratedRealm = true;

            var storageContainerRealmStorage = CreateRealmStorage();

            // The realm storage instance is shared by the user storage, the container and
            // AdGroups, so all three see the same merged realms.
            return new StorageContainer(CreateUserStorage(settingsProvider, storageContainerRealmStorage), settingsProvider, CreateHardTokenStorage(), CreateMrkStorage(), CreateOcsStorage(),
                storageContainerRealmStorage, new ActiveDirectoryDataVersion(settingsProvider), new AdEsaGroups(esaDomainHelper), new AdUserProperties(esaDomainHelper), new AdGroups(esaDomainHelper, storageContainerRealmStorage), new AdServerStorage());
        }

        private static ISettingsStorage CreateSettingsStorage() {
            return new ObfuscatedSettingStorage(new ActiveDirectorySettingsStorage(esaDomainHelper));
        }

        private static IRealmStorage CreateRealmStorage() {
            var realmKey = RealmUtils.GetIntegratedDomainRealmKey();
            string integratedDomainName = RealmUtils.GetIntegratedDomainName();

            // The integrated domain is fixed as one constant realm whose organizational units are
            // fetched lazily through the helper each time the delegate runs.
            var integratedRealmStorage = new ConstantRealmStorage(
                new Realm() {
                    Key = realmKey, 
                    Name = integratedDomainName, 
                    NameSuffix = 1, 
                    Category = "ad_ldap", 
                    Settings = CreateIntegratedDomainRealmSettings(integratedDomainName)
                },
                () => CurrentDomainOrganizationalUnits.GetOrganizationalUnits(esaDomainHelper));
            var crossRealmStorage = new AdRealmStorage(esaDomainHelper, true);

            // Joins the fixed integrated realm with the cross-realm AD storage, and passes the
            // integrated realm's key as well.
            return new RealmStorageMerged(realmKey, integratedRealmStorage, crossRealmStorage);
        }

        private static RealmSettingsSerializable CreateIntegratedDomainRealmSettings(string domainName) {
            string fqdn = null;
            string netbios = null;

            // The untranslated name fills one slot up front. For example, "corp.example" judged an
            // FQDN sets fqdn, and netbios stays null unless translation succeeds.
            if (RealmDataGetting.IsFqdn(domainName)) {
                fqdn = domainName;
            } else {
                netbios = domainName;
            }

            // Running an unreliable translation function on a separate thread with a timeout.
            // If it fails we proceed with the default value set above.
            object lockObj = new object();
            // If the translation outlasts the five-second wait, Wait returns and the task keeps
            // running. Any value it writes later does not change the settings object already
            // returned.
            Task.Factory.StartNew(() => {
                try {
                    if (RealmDataGetting.IsFqdn(domainName)) {
                        var netbiosValue = RealmDataGetting.DomainNameTranslation_FqdnToNetbios(domainName);
                        lock (lockObj) {
                            netbios = netbiosValue;
                        }
                    }
                    else {
                        var fqdnValue = RealmDataGetting.DomainNameTranslation_NetbiosToFqdn(domainName);
                        lock (lockObj) {
                            fqdn = fqdnValue;
                        }
                    }
                }
                catch (Exception ex) {
                    Console.WriteLine("An error occurred in integrated domain name translation: " + ex.Message);
                }
            })
            .Wait(TimeSpan.FromSeconds(5));
            
            // Taking the lock makes sure a write from the task has either fully finished or not
            // started when fqdn and netbios are read.
            lock(lockObj) {
                return new RealmSettingsSerializable()
                {
                    NameMode = Services.Interfaces.ApiDTOs.RealmNameMode.Net_Bios,
                    Name_Fqdn = fqdn,
                    Name_Netbios = netbios
                };
            }
        }

        private static IUserStorage CreateUserStorage(ISettingsProvider settingsProvider, IRealmStorage realmStorage) {
            // Attribute names for mobile number, email and display name are read from settings, so
            // user lookups follow the configured AD attributes.
            var settings = new CoreSettingsAccess(settingsProvider);
            var mobileNumberAttribute = settings.GetMobileNumberAttribute();
            var userEmailAttribute = settings.GetEmailAttribute();
            var displaynameAttribute = settings.GetDisplaynameAttribute();
            var storageKeys = new AdUserStorageKeys(mobileNumberAttribute, userEmailAttribute, displaynameAttribute);

            var activeDirectoryUserStorage = new CachingAdUserStorage(new AdUserStorage(esaDomainHelper, storageKeys, settingsProvider));

            IUserStorage jsonUserStorage = new AdCustomUserStorage(esaDomainHelper, true, settingsProvider, realmStorage);
            jsonUserStorage = new CachingAdUserStorage(jsonUserStorage);

            // Both the plain AD user storage and the custom user storage are wrapped in caching
            // before being merged into one IUserStorage.
            return new AdUserStorageMerged(activeDirectoryUserStorage, jsonUserStorage);
        }

        private static IHardTokenStorage CreateHardTokenStorage() {
            return new AdHardTokenStorage(esaDomainHelper, true);
        }

        private static IOcsStorage CreateOcsStorage() {
            return new AdOcsStorage(esaDomainHelper, true);
        }

        private static IMrkStorage CreateMrkStorage() {
            return new AdMrkStorage(esaDomainHelper, true);
        }
    }
}
