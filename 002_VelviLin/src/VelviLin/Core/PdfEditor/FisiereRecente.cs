namespace VelviLin.Core.PdfEditor;

using System.IO;

/// <summary>Lista celor mai recent deschise PDF-uri; pe disc, câte o cale pe rând, în fișierul dat.</summary>
public sealed class FisiereRecente
{
    /// <summary>Câte intrări păstrează lista.</summary>
    public const int Maxim = 15;

    private readonly string _fisier;

    public FisiereRecente(string fisier) => _fisier = fisier;

    /// <summary>Lista implicită, în fișierul utilizatorului.</summary>
    public static FisiereRecente Implicite() => new(AppPaths.UserFile("VelviLin.pdf-recente.txt"));

    /// <summary>Căile PDF-urilor deschise recent, de la cea mai recentă la cea mai veche.</summary>
    public List<string> Lista()
    {
        try
        {
            // A missing or unreadable file gives an empty list instead of an error.
            if (!File.Exists(_fisier)) return new();
            return File.ReadAllLines(_fisier)
                .Where(d => !string.IsNullOrWhiteSpace(d))
                .Take(Maxim).ToList();
        }
        catch (IOException) { return new(); }
        catch (UnauthorizedAccessException) { return new(); }
    }

    /// <summary>Adaugă o cale în capul listei; dacă era deja în listă, e mutată în față.</summary>
    public void Adauga(string cale)
    {
        // The path is stored in full form so that relative and absolute spellings of one file
        // become a single entry.
        string canonica = Path.GetFullPath(cale);
        var lista = Lista();
        // Paths are compared without regard to case, so an entry that differs only in case is
        // replaced, not duplicated.
        lista.RemoveAll(d => string.Equals(d, canonica, StringComparison.OrdinalIgnoreCase));
        lista.Insert(0, canonica);
        Salveaza(lista.Take(Maxim));
    }

    /// <summary>Scoate o cale din listă.</summary>
    public void Elimina(string cale)
    {
        var lista = Lista();
        // The path is compared as given, not in full form, and the file is rewritten only when
        // something was removed.
        if (lista.RemoveAll(d => string.Equals(d, cale, StringComparison.OrdinalIgnoreCase)) > 0) Salveaza(lista);
    }

    /// <summary>Actualizați intrările după redenumire.</summary>
    public void Muta(string vechi, string nou)
    {
        var lista = Lista();
        bool modificat = false;
        for (int i = 0; i < lista.Count; i++)
        {
            // A null result means the entry is not affected by the move.
            string? rescrisa = VelviLin.Core.FileTree.FileTreeService.MapMovedPath(lista[i], vechi, nou);
            if (rescrisa is null) continue;
            lista[i] = rescrisa;
            modificat = true;
        }
        // Renaming can make two entries the same; Distinct keeps the first, which is the more
        // recent.
        if (modificat) Salveaza(lista.Distinct(StringComparer.OrdinalIgnoreCase));
    }

    /// <summary>Eliminați orice intrare sub calea dată.</summary>
    public void EliminaSterse(IEnumerable<string> cai)
    {
        var sterse = cai.ToList();
        var lista = Lista();
        // Removes each entry that is one of the deleted paths or lies inside one of them.
        if (lista.RemoveAll(d => sterse.Any(c => VelviLin.Core.FileTree.FileTreeService.IsSameOrInside(d, c))) > 0)
            Salveaza(lista);
    }

    private void Salveaza(IEnumerable<string> lista)
    {
        try
        {
            // The folder is created first so that the first save works on a new profile; write
            // errors are ignored and the list is simply not saved.
            Directory.CreateDirectory(Path.GetDirectoryName(_fisier)!);
            File.WriteAllLines(_fisier, lista);
        }
        catch (IOException) { }
        catch (UnauthorizedAccessException) { }
    }
}
