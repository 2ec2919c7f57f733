using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Media.Imaging;
using VelviLin.Core.PdfEditor.Motor;

namespace VelviLin.Core.PdfEditor;

/// <summary>
/// Starea editorului PDF: documentul de bază (octeții și documentul PDFium deschis), paginile în
/// ordinea din editor și istoria comenzilor. Salvarea scrie paginile peste octeții de bază.
/// </summary>
public sealed class PdfEditorViewModel : IDisposable
{
    // Documentele deschise de editor (bazele din istorie și sursele externe), eliberate la final.
    private readonly HashSet<DocumentPdfium> _documente = new();
    private readonly List<SursaPdfExterna> _externe = new();
    private PdfCommand _salvata;

    /// <summary>Paginile; lista rămâne aceeași instanță, comenzile o modifică pe loc.</summary>
    public List<PdfPageItem> Pages { get; } = new();

    public string FilePath { get; private set; }

    public string FileName => FilePath == null ? "" : Path.GetFileName(FilePath);

    public string Parola { get; private set; }

    public byte[] ContinutBaza { get; private set; }

    public DocumentPdfium DocumentBaza { get; private set; }

    public int NumarSemnaturi { get; private set; }

    public bool EsteCriptat { get; private set; }

    public int PageCount => Pages.Count;

    public PdfCommandManager CommandManager { get; } = new();

    /// <summary>Există comenzi aplicate după încărcare sau după ultima salvare.</summary>
    public bool IsModified => CommandManager.Ultima != _salvata;

    /// <summary>Încarcă documentul deschis; adnotările aplicației preluate trec pe paginile lor.</summary>
    public void Incarca(string cale, byte[] continut, string parola, DocumentPdfium document,
                        Dictionary<int, AdnotariPreluate> adnotari)
    {
        FilePath = cale;
        Parola = parola;
        SeteazaBaza(continut, document, CreeazaPagini(document, adnotari));
        CommandManager.Goleste();
        _salvata = null;
    }

    /// <summary>Fișierul a fost mutat sau redenumit.</summary>
    public void SchimbaCalea(string caleNoua) => FilePath = caleNoua;

    /// <summary>Paginile unui document deschis, în ordine, cu adnotările preluate de pe fiecare.</summary>
    public static List<PdfPageItem> CreeazaPagini(DocumentPdfium document, Dictionary<int, AdnotariPreluate> adnotari)
    {
        var pagini = new List<PdfPageItem>();
        for (int i = 0; i < document.NumarPagini; i++)
        {
            var preluate = adnotari != null && adnotari.TryGetValue(i, out var a) ? a : AdnotariPreluate.Goale;
            pagini.Add(new PdfPageItem
            {
                Source = SursaPagina.Baza,
                OriginalIndex = i,
                SursaMotor = (document, i),
                MarimePuncte = document.MarimePagina(i),
                Adnotari = preluate.Adnotari,
                IndiciPreluate = preluate.Indici,
            });
        }
        return pagini;
    }

    /// <summary>Paginile alese (toate, la null) dintr-un PDF extern; editorul preia și eliberează sursa.</summary>
    public List<PdfPageItem> CreeazaPaginiExterne(SursaPdfExterna sursa, IEnumerable<int> indici)
    {
        if (!_externe.Contains(sursa)) _externe.Add(sursa);
        return (indici ?? Enumerable.Range(0, sursa.Document.NumarPagini))
            .Select(i => new PdfPageItem
            {
                Source = SursaPagina.Externa,
                OriginalIndex = i,
                Externa = sursa,
                SursaMotor = (sursa.Document, i),
                MarimePuncte = sursa.Document.MarimePagina(i),
            })
            .ToList();
    }

    /// <summary>Paginile așa cum se scriu, în ordinea din editor.</summary>
    public List<PaginaDeScris> InstantaneuPentruScriere() => Pages.Select(p => p.PentruScriere()).ToList();

    /// <summary>Octeții documentului construit din instantaneu, peste octeții de bază.</summary>
    public byte[] ConstruiesteDocument(List<PaginaDeScris> instantaneu, bool faraSecuritate, bool aplatizeaza) =>
        ScriitorPdf.Construieste(ContinutBaza, Parola, instantaneu, faraSecuritate, aplatizeaza);

    /// <summary>
    /// După scriere, documentul scris devine baza: paginile se refac din el și istoria se golește.
    /// Întoarce paginile ale căror miniaturi trebuie randate din nou; celelalte își păstrează miniatura.
    /// </summary>
    public List<PdfPageItem> DupaSalvare(string cale, byte[] continut, DocumentPdfium document,
                                         Dictionary<int, AdnotariPreluate> adnotari)
    {
        var vechi = Pages.ToList();
        var noi = CreeazaPagini(document, adnotari);
        var deRandat = new List<PdfPageItem>();
        for (int i = 0; i < noi.Count; i++)
        {
            // Only an original page written back unchanged renders the same as before.
            var v = i < vechi.Count ? vechi[i] : null;
            if (v != null && v.Source == SursaPagina.Baza && v.Rotation == 0 && !v.AreAdnotari
                && v.IndiciPreluate.Count == 0 && v.StraineSterse.Count == 0)
                noi[i].Miniatura = v.Miniatura;
            else
                deRandat.Add(noi[i]);
        }
        FilePath = cale;
        CommandManager.Goleste();
        _salvata = null;
        SeteazaBaza(continut, document, noi);
        ElibereazaAltele();
        return deRandat;
    }

    public StareBaza CapteazaStarea() =>
        new(ContinutBaza, DocumentBaza, Pages.ToList(), NumarSemnaturi, EsteCriptat);

    public void AplicaStarea(StareBaza stare) =>
        SeteazaBaza(stare.Continut, stare.Document, stare.Pagini, stare.NumarSemnaturi, stare.EsteCriptat);

    private void SeteazaBaza(byte[] continut, DocumentPdfium document, List<PdfPageItem> pagini)
    {
        SeteazaBaza(continut, document, pagini, document?.NumarSemnaturi ?? 0, document?.EsteCriptat ?? false);
    }

    private void SeteazaBaza(byte[] continut, DocumentPdfium document, List<PdfPageItem> pagini,
                             int numarSemnaturi, bool esteCriptat)
    {
        ContinutBaza = continut;
        DocumentBaza = document;
        if (document != null) _documente.Add(document);
        NumarSemnaturi = numarSemnaturi;
        EsteCriptat = esteCriptat;
        // The copy is taken first: the state applied may hold this same list.
        var copie = pagini.ToList();
        Pages.Clear();
        Pages.AddRange(copie);
    }

    /// <summary>Documentul și indexul din care se randează pagina; null la pagina albă.</summary>
    public (DocumentPdfium, int)? SursaRandare(PdfPageItem pagina) => pagina.SursaMotor;

    public GeometriePagina? Geometrie(PdfPageItem pagina) =>
        pagina.SursaMotor is { } s ? s.Item1.Geometrie(s.Item2) : null;

    public TextPagina TextulPaginii(PdfPageItem pagina, bool cuCutii) =>
        pagina.SursaMotor is { } s ? s.Item1.CitesteText(s.Item2, cuCutii) : TextPagina.Gol;

    public BitmapSource Miniatura(PdfPageItem pagina, int latime) =>
        pagina.SursaMotor is { } s ? s.Item1.RandeazaLaLatime(s.Item2, latime) : null;

    public List<SemnDeCarte> SemneDeCarte() => DocumentBaza?.SemneDeCarte() ?? new List<SemnDeCarte>();

    /// <summary>Pagina din editor care arată pagina <paramref name="index"/> a documentului dat.</summary>
    public PdfPageItem PaginaPentru(DocumentPdfium document, int index) =>
        Pages.FirstOrDefault(p => p.SursaMotor is { } s && s.Item1 == document && s.Item2 == index);

    /// <summary>Părțile (prima, ultima pagină) delimitate de marcajele de împărțire; goală fără marcaje.</summary>
    public List<(int, int)> SegmenteSplit()
    {
        var segmente = new List<(int, int)>();
        if (!Pages.Take(Pages.Count - 1).Any(p => p.SplitDupa)) return segmente;
        int start = 0;
        for (int i = 0; i < Pages.Count; i++)
        {
            if (Pages[i].SplitDupa || i == Pages.Count - 1)
            {
                segmente.Add((start, i));
                start = i + 1;
            }
        }
        return segmente;
    }

    public static int NrPagini(DocumentPdfium document) => document?.NumarPagini ?? 0;

    /// <summary>Adnotările aplicației din document, pe indicii paginilor; fără semnul lor în octeți,
    /// paginile nu se mai citesc.</summary>
    public static Dictionary<int, AdnotariPreluate> CitesteAdnotarile(DocumentPdfium document, byte[] continut)
    {
        var rezultat = new Dictionary<int, AdnotariPreluate>();
        if (!AdnotariStraine.ContineSemn(continut)) return rezultat;
        for (int i = 0; i < document.NumarPagini; i++)
        {
            var preluate = AdnotariStraine.PreiaAdnotari(document, i, scoateDinTipar: true);
            if (preluate.Adnotari.Count > 0) rezultat[i] = preluate;
        }
        return rezultat;
    }

    private void ElibereazaAltele()
    {
        foreach (var d in _documente.Where(d => d != DocumentBaza).ToList())
        {
            d.Dispose();
            _documente.Remove(d);
        }
        foreach (var e in _externe) e.Dispose();
        _externe.Clear();
    }

    public void Dispose()
    {
        DocumentBaza = null;
        ElibereazaAltele();
    }
}
