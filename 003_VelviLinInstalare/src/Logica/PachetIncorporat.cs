using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;

namespace VelviLin.Instalare.Logica
{
  /// <summary>
  /// Pachetul de instalare încorporat în expert, la coada fișierului: octeții
  /// <c>Setup.exe</c>-ului Velopack, apoi manifestul UTF-8, apoi o coadă de 32
  /// de octeți — marcajul, lungimea manifestului, lungimea setup-ului.
  /// </summary>
  internal sealed class PachetIncorporat
  {
    private const string MarcajText = "VelviLin.Instal1";
    /// <summary>
    /// Tail layout: 16 ASCII marker bytes, then the manifest length and the setup length as two
    /// little-endian Int64 values.
    /// </summary>
    private const int LungimeCoada = 32;
    /// <summary>Zona de la sfârșitul fișierului în care se caută coada.</summary>
    private const int ZonaCautare = 64 * 1024;
    private const int MarimeTampon = 1048576;

    private PachetIncorporat(string fisier, long inceput, long lungime, ManifestPachet manifest)
    {
      Fisier = fisier;
      Inceput = inceput;
      Lungime = lungime;
      Manifest = manifest;
    }

    public string Fisier { get; }
    public long Inceput { get; }
    public long Lungime { get; }
    public ManifestPachet Manifest { get; }

    /// <summary>
    /// A new array is built on each access, so callers cannot alter a shared copy.
    /// </summary>
    private static byte[] Marcaj => System.Text.Encoding.ASCII.GetBytes(MarcajText);

    /// <summary>
    /// Caută pachetul ca ultimul marcaj din zona de la coadă. <c>null</c> dacă
    /// expertul e gol (generare/rulare pentru test); coadă prezentă dar stricată
    /// → excepție, pentru că expertul publicat trebuie să-și transporte pachetul.
    /// </summary>
    public static PachetIncorporat Citeste(string exe)
    {
      using (FileStream fs = new FileStream(exe, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Delete))
      {
        long total = fs.Length;
        // Files smaller than 64 KiB are searched in full.
        int zona = (int)Math.Min(ZonaCautare, total);
        long start = total - zona;
        byte[] buf = new byte[zona];
        fs.Position = start;
        CitesteExact(fs, buf, zona);

        // The last match is used so that marker bytes occurring earlier in the file are not
        // mistaken for the tail.
        int poz = UltimaAparitie(buf, Marcaj);
        // No complete tail means no embedded package, so null is returned rather than an error.
        if (poz < 0 || poz + LungimeCoada > zona)
          return null;

        long lungimeManifest = BitConverter.ToInt64(buf, poz + 16);
        long lungimeSetup = BitConverter.ToInt64(buf, poz + 24);
        // The manifest sits right before the marker and the setup right before the manifest; for
        // example, with the marker at offset 10000, a manifest of 300 bytes and a setup of 5000
        // bytes, the manifest starts at 9700 and the setup at 4700.
        long inceputManifest = start + poz - lungimeManifest;
        long inceput = inceputManifest - lungimeSetup;

        // The 1024 floor keeps the expert's own bytes in front of the package, and the 4 MiB cap
        // limits the manifest allocation.
        if (lungimeManifest <= 0 || lungimeManifest > 4 * 1024 * 1024 ||
            lungimeSetup <= 0 || inceput < 1024)
          throw new InvalidDataException("Pachetul de instalare e deteriorat (coada nu se potrivește).");

        byte[] mbuf = new byte[lungimeManifest];
        fs.Position = inceputManifest;
        CitesteExact(fs, mbuf, mbuf.Length);
        ManifestPachet manifest = ManifestPachet.Citeste(System.Text.Encoding.UTF8.GetString(mbuf));
        // Mărimea din manifest trebuie să se potrivească cu cea din coadă.
        if (manifest.MarimeSetup > 0 && manifest.MarimeSetup != lungimeSetup)
          throw new InvalidDataException("Pachetul de instalare e deteriorat (mărimea nu se potrivește).");

        return new PachetIncorporat(exe, inceput, lungimeSetup, manifest);
      }
    }

    /// <summary>
    /// Scrie <c>Setup.exe</c>-ul Velopack din pachet; <paramref name="progres"/>
    /// primește fracția citită, de la 0 la 1. La final, amprenta SHA-256 se
    /// compară cu cea din manifest.
    /// </summary>
    public void Extrage(string destinatie, Action<double> progres, CancellationToken anulare)
    {
      // Path.GetDirectoryName returns null for a bare root, which would make this call throw.
      Directory.CreateDirectory(Path.GetDirectoryName(destinatie));
      using (FileStream src = new FileStream(Fisier, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Delete, MarimeTampon))
      using (FileStream dst = new FileStream(destinatie, FileMode.Create, FileAccess.Write, FileShare.None, MarimeTampon))
      using (SHA256 sha = SHA256.Create())
      {
        src.Position = Inceput;
        byte[] buf = new byte[MarimeTampon];
        long ramas = Lungime;
        while (ramas > 0)
        {
          anulare.ThrowIfCancellationRequested();
          // The read size is capped by what remains, so no bytes past the setup are copied.
          int n = src.Read(buf, 0, (int)Math.Min(buf.Length, ramas));
          // A short file means the tail points past real data.
          if (n <= 0)
            throw new InvalidDataException("Pachetul de instalare e incomplet.");
          sha.TransformBlock(buf, 0, n, null, 0);
          dst.Write(buf, 0, n);
          ramas -= n;
          // Lungime is always greater than 0 here, because Citeste rejects smaller values.
          progres?.Invoke(1.0 - (double)ramas / Lungime);
        }
        sha.TransformFinalBlock(new byte[0], 0, 0);
        string amprenta = Hex(sha.Hash);
        // Fără amprentă în manifest, verificarea se omite.
        if (!string.IsNullOrEmpty(Manifest.Sha256) &&
            !string.Equals(amprenta, Manifest.Sha256, StringComparison.OrdinalIgnoreCase))
          throw new InvalidDataException("Pachetul de instalare e deteriorat (amprenta SHA-256 diferă).");
      }
    }

    /// <summary>
    /// Rescrie expertul cu pachetul încorporat: octeții existenți ai expertului
    /// (fără vechea coadă, dacă există), Setup.exe-ul și coada nouă. Scrierea e
    /// pe un fișier temporar, apoi <c>File.Move</c> — expertul nu se atinge
    /// niciodată direct.
    /// </summary>
    public static void Compune(string expert, string setupVelopack, ManifestPachet manifest, string iesire)
    {
      // The source is read while the output is written, so the two must not be the same file.
      if (string.Equals(Path.GetFullPath(expert), Path.GetFullPath(iesire), StringComparison.OrdinalIgnoreCase))
        throw new ArgumentException("Fișierul rezultat trebuie să fie altul decât expertul.", nameof(iesire));

      using (FileStream fs = new FileStream(setupVelopack, FileMode.Open, FileAccess.Read, FileShare.Read))
      using (SHA256 sha = SHA256.Create())
      {
        // The hash and size come from the actual file, overwriting whatever the caller put in the
        // manifest.
        manifest.Sha256 = Hex(sha.ComputeHash(fs));
        manifest.MarimeSetup = fs.Length;
      }

      string tmp = iesire + ".tmp";
      using (FileStream dst = new FileStream(tmp, FileMode.Create, FileAccess.Write, FileShare.None, MarimeTampon))
      {
        // An existing package is cut off, so repeated composing does not stack packages; an empty
        // expert is copied whole.
        PachetIncorporat vechi = Citeste(expert);
        long lungimeBaza = vechi?.Inceput ?? new FileInfo(expert).Length;
        using (FileStream src = new FileStream(expert, FileMode.Open, FileAccess.Read, FileShare.Read))
          Copiaza(src, dst, lungimeBaza);
        using (FileStream src = new FileStream(setupVelopack, FileMode.Open, FileAccess.Read, FileShare.Read, MarimeTampon))
          Copiaza(src, dst, src.Length);

        byte[] manBuf = System.Text.Encoding.UTF8.GetBytes(manifest.Serializeaza());
        dst.Write(manBuf, 0, manBuf.Length);
        dst.Write(Marcaj, 0, Marcaj.Length);
        dst.Write(BitConverter.GetBytes((long)manBuf.Length), 0, 8);
        // The order must match Citeste: manifest length at marker+16, setup length at marker+24.
        dst.Write(BitConverter.GetBytes(manifest.MarimeSetup), 0, 8);
      }

      // On .NET Framework, File.Move fails if the target exists, so the old file is deleted first.
      if (File.Exists(iesire))
        File.Delete(iesire);
      File.Move(tmp, iesire);
    }

    private static void Copiaza(Stream sursa, Stream tinta, long octeti)
    {
      byte[] buf = new byte[MarimeTampon];
      while (octeti > 0)
      {
        int n = sursa.Read(buf, 0, (int)Math.Min(buf.Length, octeti));
        if (n <= 0)
          throw new EndOfStreamException();
        tinta.Write(buf, 0, n);
        octeti -= n;
      }
    }

    private static void CitesteExact(Stream s, byte[] tampon, int cati)
    {
      int citit = 0;
      while (citit < cati)
      {
        int n = s.Read(tampon, citit, cati - citit);
        if (n <= 0)
          throw new EndOfStreamException();
        citit += n;
      }
    }

    /// <summary>
    /// Ultima apariție a <paramref name="cautat"/> în zonă.
    /// </summary>
    private static int UltimaAparitie(byte[] zona, byte[] cautat)
    {
      // The scan runs from the end, so the first match found is the last occurrence.
      for (int i = zona.Length - cautat.Length; i >= 0; i--)
      {
        int j = 0;
        while (j < cautat.Length && zona[i + j] == cautat[j])
          j++;
        if (j == cautat.Length)
          return i;
      }

      return -1;
    }

    internal static string Hex(byte[] octeti)
    {
      System.Text.StringBuilder sb = new System.Text.StringBuilder(octeti.Length * 2);
      foreach (byte b in octeti)
        sb.Append(b.ToString("x2"));
      return sb.ToString();
    }
  }
}
