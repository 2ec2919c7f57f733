using System;
using System.Globalization;
using System.Text;

namespace VelviLin.Instalare.Logica
{
  /// <summary>
  /// Manifestul pachetului de instalare încorporat în expert.
  /// Format linie-cu-<c>cheie=valoare</c>, fără dependențe.
  /// <para>
  /// <b>MarimeAplicatie</b> — mărimea aplicației extrase. <b>MarimePachet</b> — mărimea comprimată
  /// a pachetului.
  /// </para>
  /// </summary>
  internal sealed class ManifestPachet
  {
    /// <summary>
    /// Versiune must end up non-empty; Citeste throws without it.
    /// </summary>
    public string Versiune { get; set; } = "";
    public string PachetId { get; set; } = "VelviLinApp";
    public string Titlu { get; set; } = "VelviLin";
    public string Runtime { get; set; } = "";
    /// <summary>Amprenta SHA-256 (hex) a <c>Setup.exe</c>-ului Velopack; verificată la extragere.</summary>
    public string Sha256 { get; set; } = "";
    /// <summary>Mărimea exactă a <c>Setup.exe</c>-ului Velopack.</summary>
    public long MarimeSetup { get; set; }
    /// <summary>Mărimea aplicației extrase pe disc.</summary>
    public long MarimeAplicatie { get; set; }
    /// <summary>Mărimea comprimată a pachetului Velopack.</summary>
    public long MarimePachet { get; set; }
    /// <summary>Mărimea decontată pe disc: extragerea cumulată cu pachetul comprimat și o marjă.</summary>
    public long MarimeNecesara => MarimePachet + MarimeAplicatie + 50000000L;

    /// <summary>
    /// Noutățile versiunii (Markdown).
    /// </summary>
    public string Noutati { get; set; } = "";

    public string Serializeaza()
    {
      StringBuilder sb = new StringBuilder();

      void Rand(string cheie, string valoare) =>
        sb.Append(cheie).Append('=').Append(valoare).Append('\n');

      // Format is written but Citeste ignores it, as it does any other unknown key.
      Rand("Format", "1");
      Rand("Versiune", Versiune);
      Rand("PachetId", PachetId);
      Rand("Titlu", Titlu);
      Rand("Runtime", Runtime);
      // Serializeaza does not escape values, so a newline inside Versiune, Titlu or another text
      // field would split its line.
      Rand("Sha256", Sha256);
      // Numerele cu Invariant, ca să se citească la fel indiferent de cultura
      // calculatorului; la citire se folosește tot InvariantCulture.
      Rand("MarimeSetup", MarimeSetup.ToString(CultureInfo.InvariantCulture));
      Rand("MarimeAplicatie", MarimeAplicatie.ToString(CultureInfo.InvariantCulture));
      Rand("MarimePachet", MarimePachet.ToString(CultureInfo.InvariantCulture));
      // Noutățile pot avea mai multe rânduri: se lasă pe o singură linie, base64.
      Rand("Noutati", Convert.ToBase64String(Encoding.UTF8.GetBytes(Noutati ?? "")));

      return sb.ToString();
    }

    /// <summary>Citește manifestul; aruncă <see cref="FormatException"/> dacă nu e valid.</summary>
    public static ManifestPachet Citeste(string text)
    {
      ManifestPachet m = new ManifestPachet();
      // Line endings are normalised so that a manifest with CRLF line breaks parses the same way.
      foreach (string rand in text.Replace("\r", "").Split('\n'))
      {
        int i = rand.IndexOf('=');
        // Lines with no '=' or with an empty key are skipped, and only the first '=' splits a
        // line, so values may contain '='.
        if (i <= 0)
          continue;
        string cheie = rand.Substring(0, i).Trim();
        string valoare = rand.Substring(i + 1).Trim();

        switch (cheie)
        {
          case "Versiune": m.Versiune = valoare; break;
          case "PachetId": m.PachetId = valoare; break;
          case "Titlu": m.Titlu = valoare; break;
          case "Runtime": m.Runtime = valoare; break;
          // Stored in lower case to match the hex produced by Hex, although the comparison during
          // extraction ignores case anyway.
          case "Sha256": m.Sha256 = valoare.ToLowerInvariant(); break;
          case "MarimeSetup": m.MarimeSetup = Numar(valoare); break;
          case "MarimeAplicatie": m.MarimeAplicatie = Numar(valoare); break;
          case "MarimePachet": m.MarimePachet = Numar(valoare); break;
          // Bad base64 only loses the release notes; it does not reject the manifest.
          case "Noutati":
            try { m.Noutati = Encoding.UTF8.GetString(Convert.FromBase64String(valoare)); }
            catch (FormatException) { m.Noutati = ""; }
            break;
        }
      }
      // A missing version is the only field that makes the manifest invalid.
      if (string.IsNullOrWhiteSpace(m.Versiune))
        throw new FormatException("Manifestul pachetului nu are versiune.");

      return m;
    }

    private static long Numar(string s)
    {
      // Unparsable, zero or negative values all become 0, which callers treat as "size unknown".
      return long.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out long n)
        && n > 0 ? n : 0;
    }
  }
}
