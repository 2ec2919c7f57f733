using System.Windows;

namespace VelviLin.Core.PdfEditor.Semnare;

/// <summary>
/// Un câmp de semnătură din formularul PDF: obiectul câmpului, numele, pagina, dreptunghiul de pe
/// pagină, valoarea (/V) și obiectul widgetului.
/// </summary>
public sealed record CampSemnatura(
    int Obiect,
    string Nume,
    int? Pagina,
    Rect Dreptunghi,
    ObRef Valoare,
    int ObiectWidget);
