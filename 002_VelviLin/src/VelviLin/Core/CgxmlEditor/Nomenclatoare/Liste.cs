/*
 * Holds nomenclature list codes as string constants, so callers name a list by field instead of
 * repeating the literal code.
 */
namespace VelviLin.Core.CgxmlEditor.Nomenclatoare;

/// <summary>
/// Codurile listelor de nomenclatoare.
/// </summary>
public static class Liste
{
    /// <summary>
    /// Each field is a const, so its value is copied into referencing assemblies at compile time,
    /// and changing a code means rebuilding them.
    /// </summary>
    public const string Folosinta = "USECAT";
    public const string DestinatieConstructie = "BUILDDEST";
    public const string TipAct = "DOCTYPE";
    public const string TipActIdentitate = "IDCARDTYPE";
    public const string TipInscriere = "REGISTRATIONTYPE";
    public const string TipArtera = "STREETTYPE";
    public const string ModDobandire = "TITLETYPE";
    public const string TipDrept = "RIGHTNAME";
    public const string Tara = "COUNTRY";
    public const string Moneda = "CURRENCY";
    public const string TipCota = "QUOTA_TYPE";
    public const string TipZona = "DISTRICT";
}
