namespace VelviLin.Content.Reguli;

/// <summary>Numele propuse pentru un set de reguli nou sau copiat.</summary>
internal static class FisiereReguli
{
    public const string Prefix = "Set nou";
    public const string Original = " (copie)";
}
