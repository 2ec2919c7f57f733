/*
 * A sampling mode, plus flag sets for data sources and verification reasons.
 */
namespace VelviLin.Core.Verificare;

public enum ModEsantion { Procent, Numar }

[Flags]
public enum SursaParteaIII { Niciuna = 0, Cgxml = 1, Ie = 2 }

[Flags]
public enum MotivVerificare
{
    Niciunul      = 0,
    /// <summary>
    /// Bits combine, so Esantion | FaraDosarIe equals 5.
    /// </summary>
    Esantion      = 1 << 0,
    ParteaIII     = 1 << 1,
    FaraDosarIe   = 1 << 2,
}
