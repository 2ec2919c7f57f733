using VelviLin.CitireActe.Documente;

namespace VelviLin.CitireActe.Componente;

/// <summary>O componentă a pipeline-ului, cu numele și versiunea ei; își eliberează sesiunile.</summary>
public interface IComponenta : IDisposable
{
    string Nume { get; }
    string Versiune { get; }
}

/// <summary>Clasificarea documentului (tip, variantă, față, orientare).</summary>
public interface IClasificatorDocument : IComponenta
{
    Task<RezultatClasificare> ClasificaAsync(Raster document, CancellationToken ct);
}

/// <summary>Detecția regiunilor de text.</summary>
public interface IDetectorRegiuni : IComponenta
{
    Task<IReadOnlyList<RegiuneDetectata>> DetecteazaAsync(Raster imagine, string context, CancellationToken ct);
}

/// <summary>Recunoașterea textului pe rânduri decupate.</summary>
public interface IRecunoastereText : IComponenta
{
    Task<IReadOnlyList<IpotezaText>> RecunoasteAsync(IReadOnlyList<Raster> linii, OptiuniRecunoastere optiuni, CancellationToken ct);
}
