// Stand-in for the licence server and the provisioning server, which can't be had here: both clients
// send their requests to it instead of the network, and it refuses every request, saying so.
using System.Text.Json;
using WELVALIA.Core.Licensing.Interfaces;

namespace WELVALIA.Utilities.Network {
    public static class RemoteServers
    {
        public static string Send(string address, string request) {
            return JsonSerializer.Serialize(new ResponseBase { Type = ResponseBase.Types.Error, Error = "request to " + address + " refused by the stand-in server" });
        }
    }
}
