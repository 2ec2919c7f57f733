using System.Windows;
using System.Windows.Media;

namespace VelviLin.Core.PdfEditor.Adnotari;

/// <summary>Unealta activă a vizualizatorului în modul Adnotare.</summary>
public enum UneltaAdnotare
{
    Niciuna, Selectare, Plasare, ZonaSemnatura, Text, Notita, Evidentiere, Subliniere, Taiere,
    Creion, Marker, Linie, Sageata, Dreptunghi, Elipsa, Acoperire,
}

/// <summary>Stilul cu care o unealtă desenează adnotările noi.</summary>
public sealed class StilAdnotare
{
    public Color Culoare { get; set; } = Colors.Red;
    public Color? Umplere { get; set; }
    public Color? CuloareChenar { get; set; }
    public double Grosime { get; set; } = 2;
    public double Opacitate { get; set; } = 1;
    public string Font { get; set; } = BazaFonturi.FontImplicit;
    public double MarimeFont { get; set; } = 12;
    public bool Aldin { get; set; }
    public bool Cursiv { get; set; }
    public AliniereText Aliniere { get; set; } = AliniereText.Stanga;

    /// <summary>Copiază stilul pe adnotarea dată.</summary>
    public void Aplica(Adnotare a)
    {
        a.Culoare = Culoare;
        a.Umplere = Umplere;
        a.CuloareChenar = CuloareChenar;
        a.Grosime = Grosime;
        a.Opacitate = Opacitate;
        a.Font = Font;
        a.MarimeFont = MarimeFont;
        a.Aldin = Aldin;
        a.Cursiv = Cursiv;
        a.Aliniere = Aliniere;
    }
}

/// <summary>Zona aleasă pentru o semnătură digitală: pagina, dreptunghiul în puncte PDF și,
/// pentru un câmp de semnătură gol al documentului, cheia lui.</summary>
public sealed record ZonaSemnaturii(PdfPageItem Pagina, Rect Locatie, int? Cheie);
