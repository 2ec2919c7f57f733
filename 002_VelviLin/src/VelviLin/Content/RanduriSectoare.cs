using VelviLin.Core.DxfEditor;

namespace VelviLin.Content;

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
