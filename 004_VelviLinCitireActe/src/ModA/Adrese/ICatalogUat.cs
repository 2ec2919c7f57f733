namespace VelviLin.CitireActe.ModA.Adrese;

/// <summary>Ierarhia administrativă: județe, UAT-urile unui județ, localitățile unui UAT.</summary>
public interface ICatalogUat
{
    IReadOnlyList<JudetCatalog> Judete { get; }
    IReadOnlyList<UatCatalog> Uaturi(string idJudet);
    IReadOnlyList<LocalitateCatalog> Localitati(string idUat);
}
