/*
 * Wraps the kiosk endpoints of the API in typed calls, all sent through the inherited Execute.
 * JSON replies are deserialized with GenieJsonSerializerOptions. If there is no response or no
 * content, the call returns an empty model with ErrorMessage from RequestErrorMessage and
 * ErrorSeverity 1. The startup call first gathers this machine's identity and Windows details from
 * the registry, DNS and network interfaces, then sends them as a JSON body.
 */
namespace SELDELOR.Genie.ApiClient.Clients
{
    using SELDELOR.Genie.ApiClient.Models;
    using Microsoft.Win32;
    using RestSharp;
    using System;
    using System.Linq;
    using System.Net;
    using System.Net.NetworkInformation;
    using System.Text.Json;

    public class GenieKioskClient : BaseClient, IGenieKioskClient
    {
        private const string Resource = "geniekiosk";
        /// <summary>
        /// When set, this name replaces the caller's machine name in the startup body, but the IP
        /// lookup still uses the caller's name.
        /// </summary>
        private readonly string? _impersonatedMachine = null;

        public GenieKioskClient(string baseUrl, string accessToken) : base(baseUrl, accessToken)
        {
        }

        public ResidentActivationModel GetActivationInfo(int residentId, int activationMethod, int maxMessagesPerUser)
        {
            // For example, residentId 42, activationMethod 3 and maxMessagesPerUser 5 give
            // geniekiosk/activate/3/resident/42?messagesPerUser=5.
            var url = $"{Resource}/activate/{activationMethod}/resident/{residentId}?messagesPerUser={maxMessagesPerUser}";
            var request = new RestRequest(url);
            var response = Execute(request);

            return (response != null && response.Content != null) ? JsonSerializer.Deserialize<ResidentActivationModel>(response.Content, GenieJsonSerializerOptions) : new ResidentActivationModel { ErrorMessage = RequestErrorMessage(request), ErrorSeverity = 1 };
        }

        public StartupInfoModel RequestMachineStartupInfo(string machineName, string genieDisplayVersion)
        {
            var request = new RestRequest("geniekiosk/startup", Method.Put);
            var useWin11 = "10";
            // The default is an empty string, so a missing CurrentBuild value makes int.Parse
            // throw a FormatException.
            var buildNumber = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "CurrentBuild", "").ToString() ?? "";
            var buildNumberInt = int.Parse(buildNumber);
            // Build 22000 is the first Windows 11 build. For example, 22631 reports "11" and 19045
            // stays "10".
            if (buildNumberInt >= 22000)
                useWin11 = "11";
            var osVersionStr = System.Environment.OSVersion.ToString();
            var displayVersionStr = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "DisplayVersion", "").ToString() ?? "";
            var editionIdStr = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "EditionID", "").ToString();
            var releaseIdStr = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "ReleaseId", "").ToString();
            var body = JsonSerializer.Serialize(new GenieStartupModel
            {
                Version = genieDisplayVersion,
                MachineName = _impersonatedMachine ?? machineName,
                IPAddress = GetLocalIPAddress(machineName),
                MACAddress = GetMACAddress(),
                SystemDateTime = DateTime.Now,
                WindowsVersion = useWin11,
                WindowsEnvironmentOsVersion = osVersionStr,
                WindowsDisplayVersion = displayVersionStr,
                WindowsEditionId = editionIdStr,
                WindowsReleaseId = releaseIdStr
            });
            // The serialized model is sent as the raw JSON request body of the PUT.
            request.AddParameter("application/json", body, ParameterType.RequestBody);

            var response = Execute(request);

            var result = (response != null && response.Content != null) ? JsonSerializer.Deserialize<StartupInfoModel>(response.Content, GenieJsonSerializerOptions) : new StartupInfoModel { ErrorMessage = RequestErrorMessage(request), ErrorSeverity = 1 };
            // Overwrites whatever name the server returned with the name the caller passed in.
            if (result?.Kiosk is not null)
                result.Kiosk.MachineName = machineName;

            return result!;
        }

        private static string GetMACAddress()
        {
            // Takes the MAC of the first interface that is up, in the order the system lists them.
            // The result is null if no interface is up.
            return NetworkInterface.GetAllNetworkInterfaces()
                .Where(nic => nic.OperationalStatus == OperationalStatus.Up)
                .Select(nic => nic.GetPhysicalAddress().ToString())
                .FirstOrDefault()!;
        }

        private static string GetLocalIPAddress(string forHostName)
        {
            // Resolves the given host name through DNS, not the local adapters, and returns the
            // first IPv4 address in the list. IPv6 addresses are skipped.
            var host = Dns.GetHostEntry(forHostName);
            foreach (var ip in host.AddressList)
            {
                if (ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                    return ip.ToString();
            }
            // Reached only when DNS returns no IPv4 address. The exception propagates out of
            // RequestMachineStartupInfo.
            throw new System.Exception("No network adapters with an IPv4 address in the system!");
        }

        public KioskSyncDateModel GetLastMediaSyncDateByMachineName(string machineName)
        {
            // The literal "geniekiosk" matches Resource, so this route shares the same prefix.
            var url = $"geniekiosk/machine/{machineName}/mediasyncdate";
            var request = new RestRequest(url);
            var response = Execute(request);

            return (response != null && response.Content != null) ? JsonSerializer.Deserialize<KioskSyncDateModel>(response.Content, GenieJsonSerializerOptions) : new KioskSyncDateModel { ErrorMessage = RequestErrorMessage(request), ErrorSeverity = 1 };
        }
    }
}
