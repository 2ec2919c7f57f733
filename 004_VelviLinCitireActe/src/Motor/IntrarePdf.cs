namespace VelviLin.CitireActe.Motor;

/// <summary>O regiune-de-interes pe o pagină, în coordonatele paginii.</summary>
public sealed record RoiPagina(int Pagina, IReadOnlyList<VelviLin.CitireActe.Contracte.Punct> PoligonPt);

/// <summary>
/// Intrarea procesării: conţinutul PDF-ului. <see cref="Roi"/> e nul când se
/// procesează documentul întreg; altfel indică zonele selectate pe pagini.
/// </summary>
public sealed record IntrarePdf(ReadOnlyMemory<byte> Continut, IReadOnlyList<RoiPagina>? Roi = null);
