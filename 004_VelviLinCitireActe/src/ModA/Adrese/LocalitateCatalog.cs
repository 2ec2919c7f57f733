using System.Text.Json;

namespace VelviLin.CitireActe.ModA.Adrese;

/// <summary>O localitate (sat/oraș) din catalog: id local, numele, uat-ul părinte și codul SIRUTA.</summary>
public sealed record LocalitateCatalog(string Id, string Nume, string IdUat, string Siruta);
