namespace VelviLin.Core.Vectorizare;

/// <summary>Optiuni de vectorizare.</summary>
public sealed class VectorizareOptiuni
{
    /// <summary>Prag de suprafata (px) pentru componentele de text.</summary>
    public int PragComponentaText { get; set; } = 800;
    /// <summary>Intreruperi maxime traversate.</summary>
    public int PunteIntreruperi { get; set; } = 2;
    /// <summary>Lungimea minima a unui ciot (px).</summary>
    public int LungimeMinimaCiot { get; set; } = 12;
    /// <summary>Toleranta de simplificare (px).</summary>
    public double TolerantaSimplificare { get; set; } = 1.2;
    /// <summary>Suprafata minima (m²).</summary>
    public double AriaMinima { get; set; } = 20;
    /// <summary>Numarul maxim de pixeli.</summary>
    public int MaximPixeli { get; set; } = 120_000_000;
    /// <summary>
    /// Not read by the shown postprocessing code.
    /// </summary>
    public bool InchideLaMargine { get; set; }
}

/// <summary>Raport per pagina + un contur simplificat per linie-poligon.</summary>
public sealed class VectorizareRezultat
{
    /// <summary>
    /// Report counters for one page, filled in by the vectorization step.
    /// </summary>
    public int ComponenteEliminate { get; set; }
    public int CioturiTaiate { get; set; }
    public int LaturiRetea { get; set; }
    public int PoligoaneSubAriaMinima { get; set; }
    public int PoligoaneInchisePeMargine { get; set; }
    public string? Eroare { get; set; }
    public long DurataMs { get; set; }
    /// <summary>
    /// Polygons stored as open point lists, one per traced outline.
    /// </summary>
    public List<List<System.Windows.Point>> Poligoane { get; } = new();
}
