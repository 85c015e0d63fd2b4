// Stand-in for Active Directory, which can't be had here: the directory's attributes are kept in a
// JSON file whose path is the environment variable WELVALIA_DIRECTORY (default directory.json in the
// working folder).
using System.Text.Json;

namespace WELVALIA.Utilities.Network {
    public class DomainHelper
    {
        public static bool CanDoAdReplication { get; set; }

        private static string FilePath => Environment.GetEnvironmentVariable("WELVALIA_DIRECTORY") ?? "directory.json";

        public DomainHelper SetDomainControllers(string[] domainControllers) {
            return this;
        }

        public string GetAttribute(string name) {
            return ReadAttributes().GetValueOrDefault(name);
        }

        public void SetAttribute(string name, string value) {
            var attributes = ReadAttributes();
            if (value == null) {
                attributes.Remove(name);
            } else {
                attributes[name] = value;
            }
            File.WriteAllText(FilePath, JsonSerializer.Serialize(attributes));
        }

        private static Dictionary<string, string> ReadAttributes() {
            return File.Exists(FilePath) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath)) : new();
        }
    }
}
