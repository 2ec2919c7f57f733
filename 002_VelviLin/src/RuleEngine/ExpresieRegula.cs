/*
 * Immutable expression tree that rule conditions and values are parsed into, covering logical
 * and/or/not and binary comparisons.
 */
namespace RuleEngine;

public abstract record Expresie;

public sealed record ExpresieSi(Expresie Stanga, Expresie Dreapta) : Expresie;
public sealed record ExpresieSau(Expresie Stanga, Expresie Dreapta) : Expresie;
public sealed record ExpresieNu(Expresie Operand) : Expresie;

public sealed record ExpresieComparatie(Expresie Stanga, string Operator, Expresie Dreapta) : Expresie;
