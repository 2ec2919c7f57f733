/*
 * Enumerations for how two rule sets differ and which source a set comes from.
 */
namespace RuleEngine;

public enum TipDiferentaReguli { DoarPeServer, DoarInCopie, Diferita }
public enum SursaSetReguli { Server, Sector }
