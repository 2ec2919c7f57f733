/*
 * Turns a byte count into short wizard text in ro-RO format, using 1024-based units.
 */
using System.Globalization;

namespace VelviLin.Instalare.Logica
{
  /// <summary>Mărimi de octeți sub formă de text, pentru ecranele expertului.</summary>
  internal static class Marimi
  {
    private static readonly CultureInfo Ro = CultureInfo.GetCultureInfo("ro-RO");

    public static string Text(long octeti)
    {
      if (octeti < 0)
        return "?";
      // At or above 1 GiB one decimal shows (1610612736 → "1,5 GB") until 100 GiB, then whole
      // numbers.
      if (octeti >= 1024L * 1024 * 1024)
        return (octeti / (1024.0 * 1024 * 1024)).ToString(octeti >= 100L * 1024 * 1024 * 1024 ? "0" : "0.#", Ro) + " GB";
      if (octeti >= 1024L * 1024)
        return (octeti / (1024.0 * 1024)).ToString("0", Ro) + " MB";

      return (octeti / 1024.0).ToString("0", Ro) + " kB";
    }
  }
}
