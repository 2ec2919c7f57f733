namespace RuleEngine;

/// <summary>De unde vine fisierul deschis in editorul de reguli.</summary>
public enum LocFisierReguli { Server, Sector, Extern }

/// <summary>Ce face dialogul unui fisier de reguli: un set nou, o copie sau o redenumire.</summary>
public enum ModFisierReguli { Nou, Copie, Redenumire }

/// <summary>Starea editorului pentru anulare/refacere: textul fisierului si nodul selectat.</summary>
public sealed record MementoRegula(string Text, IReadOnlyList<int>? Selectie);
