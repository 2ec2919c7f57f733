using VelviLin.CitireActe.Contracte;
using VelviLin.CitireActe.Documente;

namespace VelviLin.CitireActe.Motor;

/// <summary>Un act găsit pe pagină: cele patru colțuri (px pagină) și încrederea.</summary>
public sealed record ActLocalizat(IReadOnlyList<Punct> Colturi, double Incredere);

/// <summary>Localizarea actelor de pe o pagină.</summary>
public interface ILocalizatorActe
{
    IReadOnlyList<ActLocalizat> Localizeaza(Raster pagina);
}

/// <summary>Fără localizator: imaginea întreagă e un singur act.</summary>
public sealed class LocalizatorImagineIntreaga : ILocalizatorActe
{
    public IReadOnlyList<ActLocalizat> Localizeaza(Raster pagina) =>
        [new ActLocalizat([new(0, 0), new(pagina.Latime, 0), new(pagina.Latime, pagina.Inaltime), new(0, pagina.Inaltime)], 1.0)];
}
