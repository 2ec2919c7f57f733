using System.Windows;

namespace VelviLin.Core.PdfEditor.Semnare;

/// <summary>Starea unei semnături digitale într-un PDF: validitate criptografică, certificat și câmp.</summary>
public sealed record StareSemnatura
{
    public string Camp { get; init; } = "";
    /// <summary>Identitatea semnatarului, preferabil numele din certificat, altfel nume din dicționar.</summary>
    public string Semnatar { get; init; } = "";
    public string Emitent { get; init; } = "";
    /// <summary>Data expirării certificatului.</summary>
    public DateTime? ValabilPana { get; init; }
    /// <summary>Data semnării: din marca temporală, din atributul de timp al semnăturii sau din câmpul M.</summary>
    public DateTime? Data { get; init; }
    public bool AreMarcaTemporala { get; init; }
    public string Motiv { get; init; } = "";
    public string Locatie { get; init; } = "";
    public string Format { get; init; } = "";
    /// <summary>Integritatea criptografică a octeților acoperiți de ByteRange.</summary>
    public bool Integra { get; init; }
    public bool CertificatDeIncredere { get; init; }
    public string? ProblemaCertificat { get; init; }
    public AcoperireSemnatura Acoperire { get; init; }
    public string? Eroare { get; init; }
    public int? Pagina { get; init; }
    /// <summary>
    /// Rect.Empty when the field has no widget rectangle.
    /// </summary>
    public Rect Dreptunghi { get; init; } = Rect.Empty;

    /// <summary>
    /// A signature counts as valid only when its bytes verify, nothing failed, and no unapproved
    /// revision followed it; certificate trust is reported separately and does not affect this.
    /// </summary>
    public bool Valida => Integra && Eroare == null && Acoperire != AcoperireSemnatura.ModificatDupa;
}
