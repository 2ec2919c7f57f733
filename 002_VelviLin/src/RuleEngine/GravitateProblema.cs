/*
 * Problem severity levels with implicit values 0 to 2: Eroare, Avertisment, Informatie.
 */
namespace RuleEngine;

public enum GravitateProblema
{
    Eroare,
    Avertisment,
    Informatie,
}
