using VelviLin.Core.DxfEditor;
using VelviLin.Core.Sectoare;

namespace VelviLin.Content;

/// <summary>Un rând din panoul sectoarelor: membrul grupului și, dacă e adus în plansă, referința lui.</summary>
public sealed record RandSectorGrup(MembruGrup Membru, SectorReferit? Referinta)
{
    public bool EsteAdus => Referinta != null;
}

/// <summary>O opțiune a selectorului de sector în care se desenează; <c>null</c> = plansa deschisă.</summary>
public sealed record OptiuneSelector(SectorReferit? Sector, string Eticheta)
{
    public override string ToString() => Eticheta;
}

/// <summary>Layerele unui sector adus în plansă, pentru panoul de layere rude.</summary>
public sealed record LayerInRude(SectorReferit Sector, List<EditorLayer> Layere)
{
    public string Titlu => Sector.Titlu;

    /// <summary>Grupează layerele după sector, în ordinea în care apar.</summary>
    public static List<LayerInRude> Grupeaza(IEnumerable<EditorLayer> layere) =>
        layere.Where(l => l.Referinta != null).GroupBy(l => l.Referinta!)
            .Select(g => new LayerInRude(g.Key, g.ToList())).ToList();
}
