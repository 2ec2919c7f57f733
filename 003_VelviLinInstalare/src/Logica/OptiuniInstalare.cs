using System.Collections.Generic;

namespace VelviLin.Instalare.Logica;

/// <summary>Ce alege utilizatorul înainte să instaleze.</summary>
internal sealed class OptiuniInstalare
{
    /// <summary>
    /// Empty until OptiuniInitiale fills it with the existing or default root.
    /// </summary>
    public string Radacina { get; set; } = "";

    public bool ScurtaturaDesktop   { get; set; } = true;
    public bool ScurtaturaMeniuStart { get; set; } = true;

    /// <summary>Ce formate se deschid cu VelviLin la dublu-click - alegerea utilizatorului.</summary>
    public HashSet<string> Implicite { get; } = new(System.StringComparer.OrdinalIgnoreCase) { "cgxml" };
}
