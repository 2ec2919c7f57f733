using System.Collections.Generic;

namespace VelviLin.Instalare.Logica;

/// <summary>Ce spune instalatorul despre pas - textul afișat și cât a mers, ca să nu stea utilizatorul pe o bară goală.</summary>
internal sealed class Progres
{
    public Progres(Etapa etapa, double procent, string text, string? detaliu = null)
    {
        this.Etapa  = etapa;
        Procent = procent;
        Text    = text;
        Detaliu = detaliu;
    }

    public Etapa    Etapa   { get; }
    /// <summary>
    /// A percentage, so 50 means halfway.
    /// </summary>
    public double   Procent { get; }   // 0..100
    public string   Text    { get; }
    public string?  Detaliu { get; }
}

/// <summary>Ce a ieșit - suficient ca fereastra să știe ce pagină să afișeze la final, fără să interpreteze texte.</summary>
internal sealed class RezultatOperatie
{
    /// <summary>
    /// False both when set by Esec and on a new instance until set otherwise.
    /// </summary>
    public bool    Reusit { get; set; }
    /// <summary>
    /// The text shown to the user; Detalii holds the detail for the log.
    /// </summary>
    public string? Eroare { get; set; }    // explicația pentru utilizator
    public string? Detalii { get; set; }   // detalii pentru jurnal

    public bool    NecesitaRepornire        { get; set; }
    public string? Radacina                 { get; set; }
    /// <summary>
    /// Read-only reference, so callers add to this list rather than replacing it.
    /// </summary>
    public List<string> AsocieriPastrateDeWindows { get; } = new();

    /// <summary>
    /// Builds a failed result in one step, with no restart flag and no root set.
    /// </summary>
    public static RezultatOperatie Esec(string eroare, string? detalii = null) => new() { Reusit = false, Eroare = eroare, Detalii = detalii };
}
