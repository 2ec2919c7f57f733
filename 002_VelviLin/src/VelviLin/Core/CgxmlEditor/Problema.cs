 namespace VelviLin.Core.CgxmlEditor;

/// <summary>O problemă de conformitate, așa cum o știe fișierul CGXML.</summary>
public sealed record Problema(
    NivelProblema Nivel,
    string Mesaj,
    string? Sursa,
    EntitateVM? Entitate,
    Camp? Camp)
{
    /// <summary>Locul exact, ușor de afișat: entitate și câmp.</summary>
    public string Unde => Camp is null ? (Entitate?.Cale) ?? "" : $"{Entitate?.Cale}/{Camp.Eticheta}";

    /// <summary>
    /// Any level other than warning or error reads as an informational note, including values
    /// outside the enum.
    /// </summary>
    public string NivelText => Nivel switch
    {
        NivelProblema.Avertisment => "Avertisment",
        NivelProblema.Eroare => "Eroare",
        _ => "Informare",
    };

    /// <summary>Reface nivelul, așa cum a fost scris în scenariu.</summary>
    public static NivelProblema DinSeveritate(string? severitate) => severitate?.Trim().ToLowerInvariant() switch
    {
        "avertisment" or "warning" => NivelProblema.Avertisment,
        "eroare" or "error" => NivelProblema.Eroare,
        _ => NivelProblema.Informare,
    };
}
