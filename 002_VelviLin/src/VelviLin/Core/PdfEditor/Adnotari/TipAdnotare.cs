/*
 * Annotation kinds, numbered implicitly from 0, so inserting a member shifts every later value.
 */
namespace VelviLin.Core.PdfEditor.Adnotari;

public enum TipAdnotare
{
    Cerneala,
    Linie,
    Sageata,
    Dreptunghi,
    Elipsa,
    Acoperire,
    Evidentiere,
    Subliniere,
    Taiere,
    Notita,
    CasetaText,
    Stampila,
    Imagine,
    Semnatura,
    Marcaj,
    Semn,
    Figura,
    BaraSemnStilou,
    Stilou,
    ANAF_Proces,
    ANAF_Antet,
    Continuare,
}

/// <summary>
/// Text alignment; its default, zero value is Stanga.
/// </summary>
public enum AliniereText { Stanga, Centru, Dreapta }
