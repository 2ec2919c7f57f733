using System.Linq;
using System.Management;

public static partial class HWIDProvider
{
    /// <summary>
    /// Serial number of the motherboard (WMI Win32_BaseBoard); empty when it cannot be read.
    /// </summary>
    private static string GetBaseBoardSerial() => ReadWmi("SELECT SerialNumber FROM Win32_BaseBoard", "SerialNumber");

    /// <summary>
    /// Id of the first processor (WMI Win32_Processor); empty when it cannot be read.
    /// </summary>
    private static string GetProcessorId() => ReadWmi("SELECT ProcessorId FROM Win32_Processor", "ProcessorId");

    private static string ReadWmi(string query, string property)
    {
        try
        {
            using var searcher = new ManagementObjectSearcher(query);
            return searcher.Get().Cast<ManagementBaseObject>()
                .Select(o => o[property]?.ToString()?.Trim())
                .FirstOrDefault(v => !string.IsNullOrEmpty(v)) ?? "";
        }
        catch { }

        return "";
    }
}
