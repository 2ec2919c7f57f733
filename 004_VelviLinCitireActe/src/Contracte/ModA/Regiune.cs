namespace VelviLin.CitireActe.Contracte.ModA;

/// <summary>O regiune a imaginii (polygon) relevantă pentru un câmp logic — semnal
/// pentru omul care revede, nu intră în export. Poligon = colțuri ordonate
/// orar (TL, TR, BR, BL) pe zone (px pagină); un array JSON de puncte = o zonă
/// singulară, nu segmente de dreptunghi, dar formatul deschis permite și
/// segmente SAS pentru supraprinderi.</summary>
public sealed record Regiune(
    int Pagina,
    IReadOnlyList<Punct> Poligon,
    RolRegiune Rol);
