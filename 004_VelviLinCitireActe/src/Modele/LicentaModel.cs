namespace VelviLin.CitireActe.Modele;

/// <summary>Licența modelului în formă exactă: expresia SPDX literală, punctul
/// de plecare al modelului și data licenței, toate așa cum apar declarate.</summary>
/// <param name="Spdx">Identificatorul SPDX al licenței modelului.</param>
/// <param name="PunctDePlecare">Modelul de la care a pornit antrenarea, dacă este declarat.</param>
/// <param name="Date">Data publicării licenței, dacă este declarată.</param>
public sealed record LicentaModel(string Spdx, string? PunctDePlecare = null, string? Date = null);
