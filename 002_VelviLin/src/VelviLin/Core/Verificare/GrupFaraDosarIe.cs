using DocumentManager;

namespace VelviLin.Core.Verificare;

/// <summary>CGXML-urile fără dosar care poartă același IE: grupul-pereche al verificării de sector.</summary>
public sealed class GrupFaraDosarIe
{
    public sealed record Membru(CGXmlDoc Doc, bool CaMajoritatea);

    private GrupFaraDosarIe(IReadOnlyList<Membru> membri, CGXmlDoc referinta)
    {
        Membri = membri;
        Referinta = referinta;
    }

    public IReadOnlyList<Membru> Membri { get; }

    /// <summary>Varianta cu IE-ul activ (ca registrul); în lipsă, primul membru.</summary>
    public CGXmlDoc Referinta { get; }

    public int InMajoritate => Membri.Count(m => m.CaMajoritatea);

    public int Diferite => Membri.Count - InMajoritate;

    /// <summary>Un CGXML fără număr de dosar.</summary>
    public static bool Eligibil(CGXmlDoc doc) => string.IsNullOrWhiteSpace(doc.NrDosar);

    /// <summary>Cel mai mare grup (cel puțin două) de documente eligibile cu același IE; null dacă nu e niciunul.</summary>
    public static GrupFaraDosarIe? Construieste(IEnumerable<CGXmlDoc> documente)
    {
        var grup = documente.Where(d => Eligibil(d) && !string.IsNullOrWhiteSpace(d.IeEfectiv))
            .GroupBy(d => d.IeEfectiv.Trim())
            .Where(g => g.Count() >= 2)
            .OrderByDescending(g => g.Count())
            .FirstOrDefault();
        if (grup is null) return null;

        var membri = grup.OrderBy(d => d.ID).Select(d => new Membru(d, d.ActiveIeID)).ToList();
        var referinta = membri.FirstOrDefault(m => m.CaMajoritatea)?.Doc ?? membri[0].Doc;
        return new GrupFaraDosarIe(membri, referinta);
    }
}
