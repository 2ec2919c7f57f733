using netDxf;
using PDFManager;
using PdfSharp.Drawing;
using System;
using System.Collections.Generic;
using System.Windows;
using ToolsManagement.SettingsControls;

namespace PDFManager;

/// <summary>
/// O linie de text a plansei, cu înălțimile ei pentru cele două scări și grosimea liniei.
/// </summary>
public class PlansaTextLine
{
    public string Text { get; set; } = string.Empty;
    /// <summary>
    /// The default matches PlansaTextHeight.Paper(4): 4 at 1:1000 and 8 at 1:2000.
    /// </summary>
    public PlansaTextHeight Height { get; set; } = new(4, 8);
    /// <summary>0,25 mm implicit.</summary>
    public netDxf.Lineweight Lineweight { get; set; } = netDxf.Lineweight.W25;

    public PlansaTextLine() { }

    /// <summary>
    /// When lw is omitted it is W25, the same as the property default, so both constructors give
    /// the same weight.
    /// </summary>
    public PlansaTextLine(string text, PlansaTextHeight height, netDxf.Lineweight lw = netDxf.Lineweight.W25)
    {
        Text = text;
        Height = height;
        Lineweight = lw;
    }
}

/// <summary>
/// Înălțimea textelor unei scări: la scara 1:1000 și la 1:2000, interpolată între ele.
/// </summary>
public sealed class PlansaTextHeight
{
    public double At1000 { get; set; } = 4.0;
    public double At2000 { get; set; } = 8.0;

    public PlansaTextHeight() { }
    public PlansaTextHeight(double at1000, double at2000)
    {
        At1000 = at1000;
        At2000 = at2000;
    }

    /// <summary>
    /// Heights are clamped outside 1:1000–1:2000 and linear between them. For 4/8 at 1:1500 this
    /// gives 4 + 4 * 500 / 1000 = 6; 1:500 gives 4 and 1:5000 gives 8.
    /// </summary>
    public double For(int scale) => scale <= 1000 ? At1000 : scale >= 2000 ? At2000
        : At1000 + (At2000 - At1000) * (scale - 1000) / 1000.0;

    /// <summary>Înălțime pe hârtie: la 1:2000 valoarea e dublă față de 1:1000.</summary>
    public static PlansaTextHeight Paper(double mm) => new(mm, mm * 2);

    /// <summary>Înălțime fixă, identică la ambele scări.</summary>
    public static PlansaTextHeight Fixed(double units) => new(units, units);
}

/// <summary>
/// Ce și cum trece dintr-un strat al planului sursă în planul ANCPI.
/// </summary>
public class PlansaLayerSpec
{
    /// <summary>Cheia din setările aplicației pentru numele stratului sursă.</summary>
    public string? ConfigKey { get; set; }

    /// <summary>Numele stratului sursă. <c>null</c> = ia numele din setarea <see cref="ConfigKey"/>.</summary>
    public string? SourceLayerName { get; set; }

    public PlansaLayerKind Kind { get; set; }
    public PlansaLayerConstraint Constraint { get; set; }

    /// <summary>Numele sub care stratul apare în planul ANCPI. <c>null</c> = numele sursei.</summary>
    public string? NewName { get; set; }

    /// <summary>Culoarea AutoCAD (ACI).</summary>
    public AciColor Color { get; set; } = new AciColor(7);

    public Lineweight Lineweight { get; set; } = Lineweight.W13;

    /// <summary>Poziția în tabelul explicativ. -1 = nu apare.</summary>
    public int LegendPosition { get; set; } = -1;

    /// <summary>Denumirea în tabelul explicativ.</summary>
    public string? LegendName { get; set; }

    /// <summary>Textul eșantion afișat în tabelul explicativ.</summary>
    public string? LegendSampleText { get; set; } = "CS";

    public bool NormalizeTextHeight { get; set; } = true;

    // ——— text ———

    public PlansaFont Font { get; set; }

    /// <summary>Filtru pe textele copiate: trece doar ce acceptă filtrul.</summary>
    public Func<string, bool>? TextFilter { get; set; }

    /// <summary>
    /// When null, no height is set for the layer. Every text spec in DefaultLayers sets one through
    /// Paper, e.g. Paper(4.0) gives 4 at 1:1000 and 8 at 1:2000.
    /// </summary>
    public PlansaTextHeight? TextHeight { get; set; }

    /// <summary>Textul copiat păstrează aspectul din sursă.</summary>
    public bool KeepSourceAppearance { get; set; }

    // ——— geometrie ———

    public bool? Visible { get; set; }

    /// <summary>Acceptă și geometrii deschise.</summary>
    public bool AcceptOpenGeometry { get; set; }

    /// <summary>Strat obligatoriu.</summary>
    public bool Required { get; set; }

    public bool SkipBuildingMarkerTexts { get; set; }
    public bool TrimSuffixAfterSlash { get; set; }

    /// <summary>
    /// Zero unless a spec sets it. DefaultLayers sets 35 only on the existing-parcels layer.
    /// </summary>
    public double TrimBeyondParcelsMm { get; set; }

    /// <summary>
    /// Zero unless a spec sets it. DefaultLayers sets 45 only on the dossier perimeter layer.
    /// </summary>
    public double KeepNearParcelsMm { get; set; }

    // ——— sursă ———

    /// <summary>Cheia din setări pentru fișierul sursă.</summary>
    public string? SourceFileConfigKey { get; set; }
    public string? SourceFile { get; set; }

    /// <summary>Stratul textelor de vecinătate.</summary>
    public bool IsNeighbors { get; set; }

    /// <summary>Fișierul sursă rezolvat la aplicare.</summary>
    internal string? ResolvedSourceFile { get; set; }

    /// <summary>Numele sursei rezolvat la aplicare.</summary>
    internal string? ResolvedSourceName { get; set; }

    /// <summary>Strat construit de program (nu se preia din sursă).</summary>
    public bool IsGenerated { get; set; }

    /// <summary>Numele sub care trece stratul: cel nou sau, dacă nu e definit, cel al sursei.</summary>
    internal string OutputName => string.IsNullOrWhiteSpace(NewName) ? ResolvedSourceName! : NewName!;
}

/// <summary>
/// Setările planului ANCPI: formatul și scara, textele plansei și straturile preluate.
/// </summary>
public class PlansaSettings
{
    /// <summary>Intervalul caroiajului, în metri.</summary>
    public double? GridIntervalMeters;

    /// <summary>Suprascrie formatul de hârtie ales.</summary>
    public string? ForcePaperFormat;

    /// <summary>Suprascrie scara aleasă.</summary>
    public int? ForceScale;

    /// <summary>Suprascrie orientarea aleasă.</summary>
    public bool? ForceLandscape;

    /// <summary>Dimensiunea casetei de semnătură, în puncte PDF.</summary>
    public XSize? SignatureBoxPt;

    public PaperPolicy PaperPolicy = PaperPolicy.PreferSmallSheet;

    /// <summary>Formatele și scările acceptate.</summary>
    public List<string> AllowedPaperFormats = new() { "A5", "A4" };
    /// <summary>
    /// Every PlansaTextHeight in these settings is given for exactly these two scales. Any other
    /// scale gets an interpolated or clamped height.
    /// </summary>
    public List<int> AllowedScales = new() { 1000, 2000 };

    /// <summary>Liniile titlului planului, cu înălțimile pentru cele două scări.</summary>
    public List<PlansaTextLine> TitleLines = new()
    {
        new PlansaTextLine("PLANUL DE IDENTIFICARE CADASTRALA", new PlansaTextHeight(10, 20), netDxf.Lineweight.W35),
        new PlansaTextLine("UNITATEA ADMINISTRATIV TERITORIALĂ ......", new PlansaTextHeight(8, 16), netDxf.Lineweight.W30),
        new PlansaTextLine("JUDETUL ......", new PlansaTextHeight(6, 16), netDxf.Lineweight.W25)
    };

    /// <summary>
    /// A field initializer, so every new PlansaSettings calls LoadText again.
    /// </summary>
    public string BottomText = PlansaBottomTextConfig.LoadText();

    /// <summary>Înălțimea, pasul și grosimea textului de jos.</summary>
    public PlansaTextHeight BottomTextHeight = PlansaTextHeight.Paper(6.0);
    /// <summary>
    /// The pitch is 13.6 at 1:1000 and 27.2 at 1:2000, against a text height of 6 and 12. That
    /// leaves 7.6 and 15.2 between consecutive lines.
    /// </summary>
    public PlansaTextHeight BottomTextLinePitch = PlansaTextHeight.Paper(13.6);
    public netDxf.Lineweight BottomTextLineweight = netDxf.Lineweight.W30;

    /// <summary>Titlul tabelului explicativ și înălțimile textelor lui pentru cele două scări.</summary>
    public string LegendTitle = "TABEL EXPLICATIV SIMBOLURI";
    /// <summary>
    /// The title height stays 6 at both scales and does not double like Paper. The legend text goes
    /// from 4 to 6, so 1:1500 gives 5.
    /// </summary>
    public PlansaTextHeight LegendTitleHeight = new(6, 6);
    public PlansaTextHeight LegendTextHeight = new(4, 6);
    public netDxf.Lineweight LegendTextLineweight = netDxf.Lineweight.W25;

    public bool DrawNorthArrow = true;

    public double SectorMaxGapMeters = 20.0;
    public bool OrientNeighborsToSector = true;
    public bool DrawSectorLabel = true;
    /// <summary>
    /// 6 at 1:1000 and 8 at 1:2000, not doubled.
    /// </summary>
    public PlansaTextHeight SectorLabelHeight = new(6, 8);
    public AciColor SectorLabelColor = new AciColor(250);
    public netDxf.Lineweight SectorLabelLineweight = netDxf.Lineweight.W100;
    public bool DrawSectorLabelBackground = true;
    public AciColor SectorLabelBackgroundColor = new AciColor(2);
    /// <summary>
    /// A ratio that reuses the height interpolation, not a height. It is 1.325 at 1:1000 and 1.15
    /// at 1:2000, so 1:1500 gives 1.325 - 0.175 * 0.5 = 1.2375.
    /// </summary>
    public PlansaTextHeight SectorLabelBackgroundFactor = new(1.325, 1.15);

    /// <summary>
    /// DefaultLayers builds a new list on every call, so each settings instance owns its own specs.
    /// Legend positions run 0–7; the last two specs keep -1 and stay out of the legend. Those two
    /// read the same source layer with complementary filters (IsUatNeighbor and its negation), so
    /// each text lands in exactly one of 08_VecinBN and 09_DenTopoBN.
    /// </summary>
    public List<PlansaLayerSpec> Layers = DefaultLayers();

    /// <summary>
    /// Lista implicită a straturilor.
    /// </summary>
    public static List<PlansaLayerSpec> DefaultLayers() => new()
    {
        // Perimetrul dosarului cadastral.
        new PlansaLayerSpec { ConfigKey = SettingsControl.layerNameForPlansaANCPI, SourceFileConfigKey = SettingsControl.fileNameForPlansaANCPI, Kind = PlansaLayerKind.Poly,
            Constraint = PlansaLayerConstraint.All, AcceptOpenGeometry = true, Required = true,
            NewName = PlansaANCPI.LayerName("00_ImobileVB"), Color = new AciColor(240), Lineweight = netDxf.Lineweight.W100, LegendPosition = 0, LegendName = "PERIMETRUL DE FORMARE AL DOSARULUI CADASTRAL",
            KeepNearParcelsMm = 45 },

        // Sectoarele cadastrale, construite de program.
        new PlansaLayerSpec { SourceLayerName = PlansaANCPI.LayerSector, IsGenerated = true, Kind = PlansaLayerKind.Poly,
            NewName = PlansaANCPI.LayerSector, Color = new AciColor(82), Lineweight = netDxf.Lineweight.W100, LegendPosition = 1, LegendName = "HOTARUE SECTOARELOR CADASTRALE" },

        // Parcele existente.
        new PlansaLayerSpec { ConfigKey = SettingsControl.layerAltensPlansaANCPI, Kind = PlansaLayerKind.Poly,
            Constraint = PlansaLayerConstraint.All,
            NewName = PlansaANCPI.LayerName("01_ImobileBN"), Color = new AciColor(5), Lineweight = netDxf.Lineweight.W100, LegendPosition = 2, LegendName = "VECINATATIILE IMOBILELOR EXISTENTE",
            TrimBeyondParcelsMm = 35 },

        // Hotare: UAT + sectoare.
        new PlansaLayerSpec { ConfigKey = SettingsControl.layerNameForUATanSector, Kind = PlansaLayerKind.Poly,
            Constraint = PlansaLayerConstraint.All,
            NewName = PlansaANCPI.LayerName("02_HotarBN"), Color = new AciColor(250), Lineweight = netDxf.Lineweight.W40, LegendPosition = 3, LegendName = "VECINATATIILE HOTARULUI" },

        // Construcții.
        new PlansaLayerSpec { ConfigKey = SettingsControl.layerNameForConstructiiANCPI, Kind = PlansaLayerKind.Poly,
            Constraint = PlansaLayerConstraint.InsideParcels,
            NewName = PlansaANCPI.LayerName("03_ConstrBN"), Color = new AciColor(7), Lineweight = netDxf.Lineweight.W20, LegendPosition = 4, LegendName = "IMOBILE EXISTENTE CONSTRUIRE" },

        // Etichete.
        new PlansaLayerSpec { ConfigKey = SettingsControl.layerLabelsForImolboePlan, Kind = PlansaLayerKind.Text,
            Constraint = PlansaLayerConstraint.InsideParcels,
            NewName = PlansaANCPI.LayerName("04_NrCadBN"), Color = new AciColor(250), Lineweight = netDxf.Lineweight.W13,
            LegendPosition = 5, LegendName = SettingsControl.layerNameForPLABEL2, LegendSampleText = "CS04_35212270",
            Font = PlansaFont.Arial, TextHeight = PlansaTextHeight.Paper(4.0) },

        new PlansaLayerSpec { ConfigKey = SettingsControl.layerNameForPLABEL3, Kind = PlansaLayerKind.Text,
            Constraint = PlansaLayerConstraint.InsideParcels,
            NewName = PlansaANCPI.LayerName("05_NrTopoBN"), Color = new AciColor(7), Lineweight = netDxf.Lineweight.W13,
            LegendPosition = 6, LegendName = SettingsControl.layerNameForPLABEL3, LegendSampleText = "69",
            TextHeight = PlansaTextHeight.Paper(2.0) },

        new PlansaLayerSpec { ConfigKey = SettingsControl.layerTextForCategoriiANCPI, Kind = PlansaLayerKind.Text,
            Constraint = PlansaLayerConstraint.InsideParcels,
            NewName = PlansaANCPI.LayerName("06_DenCadBN"), Color = new AciColor(7), Lineweight = netDxf.Lineweight.W13,
            LegendPosition = 7, LegendName = SettingsControl.layerTextForCategoriiANCPI, LegendSampleText = "STS",
            SkipBuildingMarkerTexts = true, TrimSuffixAfterSlash = true,
            TextHeight = PlansaTextHeight.Paper(4.0) },

        // Vecinătăți.
        new PlansaLayerSpec { ConfigKey = SettingsControl.layerNameForUATanSectorTEXT, Kind = PlansaLayerKind.Text,
            Constraint = PlansaLayerConstraint.All,
            NewName = PlansaANCPI.LayerName("08_VecinBN"), Color = new AciColor(240), Lineweight = netDxf.Lineweight.W13,
            TextHeight = PlansaTextHeight.Paper(6.0), TextFilter = PlansaANCPI.IsUatNeighbor, IsNeighbors = true },

        // Restul textelor de pe același strat (fără vecinii UAT).
        new PlansaLayerSpec { ConfigKey = SettingsControl.layerNameForUATanSectorTEXT, Kind = PlansaLayerKind.Text,
            Constraint = PlansaLayerConstraint.All,
            NewName = PlansaANCPI.LayerName("09_DenTopoBN"), Color = new AciColor(7), Lineweight = netDxf.Lineweight.W13,
            TextHeight = PlansaTextHeight.Paper(6.0), TextFilter = t => !PlansaANCPI.IsUatNeighbor(t), IsNeighbors = true },
    };
}
