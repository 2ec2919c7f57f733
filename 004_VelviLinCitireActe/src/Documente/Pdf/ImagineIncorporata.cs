using System.Collections.Generic;

namespace VelviLin.CitireActe.Documente.Pdf;

/// <summary>
/// O imagine rasterizată găsită în interiorul PDF-ului, descrisă prin parametrii ei.
/// </summary>
/// <param name="LatimePx">Lărgimea imaginii, în pixeli.</param>
/// <param name="InaltimePx">Înălțimea imaginii, în pixeli.</param>
/// <param name="Filtre">Filtrul sau lanțul de filtre ale fluxului.</param>
/// <param name="BitiPePixel">Adâncimea de culoare, așa cum e declarată de flux.</param>
/// <param name="DpiEfectiv">Rezoluția efectivă a imaginii.</param>
/// <param name="Acoperire">Ce parte din pagină umple imaginea.</param>
/// <param name="AliniataLaAxe">Imaginea e plasată cu axele, nu rotită.</param>
public sealed record ImagineIncorporata(
    int LatimePx,
    int InaltimePx,
    IReadOnlyList<string> Filtre,
    int BitiPePixel,
    double DpiEfectiv,
    double Acoperire,
    bool AliniataLaAxe);
