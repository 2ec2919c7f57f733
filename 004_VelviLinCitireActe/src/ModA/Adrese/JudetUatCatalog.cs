using VelviLin.CitireActe.Contracte;
using VelviLin.CitireActe.Modele;

namespace VelviLin.CitireActe.ModA.Adrese;

/// <summary>Județ din catalog — pentru selectorul județului.</summary>
public sealed record JudetCatalog(string Id, string Cod, string Nume, string Siruta);

/// <summary>UAT din catalog, legat de județ prin <c>IdJudet</c>.</summary>
public sealed record UatCatalog(string Id, string Nume, string IdJudet, string Siruta);
