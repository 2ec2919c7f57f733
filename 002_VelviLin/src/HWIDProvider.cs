/*
 * Builds a hardware fingerprint by joining the board and processor identifiers and one MAC address
 * with dashes, then hashing that text with SHA-256 into 32 hex characters.
 */
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;
using System.Linq;

public static partial class HWIDProvider
{
    public static string GetHardwareId()
    {
        var boardId = GetBaseBoardSerial();
        var cpuId = GetProcessorId();
        // A missing MAC becomes an empty string, so the joined text then ends with a dash.
        var macAddress = GetMacAddress() ?? "";

        var deviceDetails = $"{boardId}-{cpuId}-{macAddress}";

        return HashString(deviceDetails);
    }

    private static string GetMacAddress()
    {
        try
        {
            var interfaces = NetworkInterface.GetAllNetworkInterfaces()
                .Where(nic => nic.OperationalStatus == OperationalStatus.Up)
                .OrderByDescending(nic => nic.Speed);

            foreach (var nic in interfaces)
            {
                if (nic.NetworkInterfaceType == NetworkInterfaceType.Loopback || nic.GetPhysicalAddress() == null) continue;

                var address = nic.GetPhysicalAddress().ToString();
                if (string.IsNullOrWhiteSpace(address)) continue;

                string desc = nic.Description?.ToLower() ?? "";
                // Adapters whose lowercased description mentions a virtual, VMware or Hyper-V
                // adapter are skipped.
                if (!desc.Contains("virtual") && !desc.Contains("vmware") && !desc.Contains("hyper-v"))
                {
                    return address;
                }
            }
        }
        catch { }

        // Reached when no adapter qualifies or enumeration throws.
        return null;
    }

    private static string HashString(string input)
    {
        using (SHA256 sha256 = SHA256.Create())
        {
            byte[] hashBytes = sha256.ComputeHash(Encoding.UTF8.GetBytes(input));

            // Only the first 16 of the 32 hash bytes are kept, giving 32 hex digits once the
            // dashes are removed.
            string hash = BitConverter.ToString(hashBytes, 0, 16).Replace("-", "");

            return hash.ToUpperInvariant();
        }
    }
}
