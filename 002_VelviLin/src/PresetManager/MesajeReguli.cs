namespace PresetManager;

/// <summary>Atributele mesajelor de regulă citite din XML.</summary>
internal static class MesajeReguli
{
    public const string AtrGuid = "guid";
}
