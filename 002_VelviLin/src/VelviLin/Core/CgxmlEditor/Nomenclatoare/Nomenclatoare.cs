using System.Collections.Frozen;

namespace VelviLin.Core.CgxmlEditor.Nomenclatoare;

/// <summary>Judet.</summary>
public sealed record JudetN(string Id, string Nume);

/// <summary>UAT. JudetId -> JudetN.Id.</summary>
public sealed record UatN(string Sirsup, string Nume, string Siruta, string JudetId);

/// <summary>Localitate. Sirsup -> UatN.Sirsup.</summary>
public sealed record LocalitateN(string Id, string Siruta, string Nume, string Sirsup);
