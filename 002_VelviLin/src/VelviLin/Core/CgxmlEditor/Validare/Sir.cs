namespace VelviLin.Core.CgxmlEditor.Validare;

/// <summary>Textele și numele fixe ale validatorului CGXML.</summary>
internal static class Sir
{
    /// <summary>Numele setului de reguli al editorului, în <see cref="RuleEngine.RuleDocsStore"/>.</summary>
    public const string NumeEditor = RuleEngine.SeturiReguli.SetEditorCgxml;

    /// <summary>Atributul mesajului de regulă care numește câmpul vizat.</summary>
    public const string Nume = PresetManager.MesajeReguli.AtrGuid;

    /// <summary>Grupul unei persoane în schimbările simulate: „Cartea 2 / Persoana 1”.</summary>
    public const string EtichetaPersoanaRegex = @"^(Cartea \d+) / Persoana (\d+)$";

    public const string AdresaFaraTrunchi = "(gol)";
    public const string AdresaCodNecunoscutFs = "cod necunoscut ";
}
