using VelviLin.CitireActe.ModA.Extragere;

namespace VelviLin.CitireActe.Motor;

/// <summary>Un act citit, cu identificatorul şi pagina pe care a fost găsit.</summary>
public sealed record ActPePagina(string Id, int Pagina, ActCitit Act);
