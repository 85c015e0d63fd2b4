/*
 * Describes realms and their naming settings and gathers helpers that derive realm and domain
 * names. These cover the integrated realm key built from the current user's domain, conversion
 * between FQDN and NetBIOS domain names, and the organizational units read from a directory
 * attribute.
 */
using System.Net;
using WELVALIA.Services.Interfaces.ApiDTOs;
using WELVALIA.Utilities.Network;

namespace WELVALIA.Core.Realms {
    public class Realm
    {
        public string Key { get; set; }
        public string Name { get; set; }
        public int NameSuffix { get; set; }
        public string Category { get; set; }
        public RealmSettingsSerializable Settings { get; set; }
    }

    public class RealmSettingsSerializable
    {
        public RealmNameMode NameMode { get; set; }
        public string Name_Fqdn { get; set; }
        public string Name_Netbios { get; set; }
    }
}

namespace WELVALIA.Core.Realms.Storage {
    public interface IRealmStorage { }

    public class ConstantRealmStorage : IRealmStorage
    {
        public ConstantRealmStorage(Realm realm, Func<string[]> getOrganizationalUnits) { }
    }

    public class AdRealmStorage : IRealmStorage
    {
        public AdRealmStorage(DomainHelper domainHelper, bool useCache) { }
    }

    public class RealmStorageMerged : IRealmStorage
    {
        public RealmStorageMerged(string integratedRealmKey, IRealmStorage integratedRealmStorage, IRealmStorage crossRealmStorage) { }
    }
}

namespace WELVALIA.Utilities.Realms {
    public static class StandardRealms
    {
        public static bool HasIntegratedRealm { get; set; }
    }

    public static class RealmUtils
    {
        public static string GetIntegratedDomainName() {
            return Environment.UserDomainName;
        }

        public static string GetIntegratedDomainRealmKey() {
            // For a user domain CORP the key is ad_ldap:corp. Lowercasing makes the key the same
            // whatever case the domain name is reported in.
            return "ad_ldap:" + GetIntegratedDomainName().ToLowerInvariant();
        }
    }

    public static class RealmDataGetting
    {
        public static bool IsFqdn(string domainName) {
            return domainName.Contains('.');
        }

        public static string DomainNameTranslation_FqdnToNetbios(string fqdn) {
            // Takes the first label in upper case, so corp.example.com gives CORP. A name without
            // dots is returned whole, upper-cased.
            return fqdn.Split('.')[0].ToUpperInvariant();
        }

        public static string DomainNameTranslation_NetbiosToFqdn(string netbios) {
            // Relies on a DNS lookup, so it blocks while waiting and throws when the name cannot
            // be resolved.
            return Dns.GetHostEntry(netbios).HostName;
        }
    }

    public static class CurrentDomainOrganizationalUnits
    {
        public static string[] GetOrganizationalUnits(DomainHelper domainHelper) {
            // A missing attribute gives an empty array. A value a;b gives two entries, and an
            // empty string gives one empty entry.
            return domainHelper.GetAttribute("organizationalUnits")?.Split(';') ?? [];
        }
    }
}
