/*
 * Holds one drawn annotation in canvas coordinates: its geometry, styling, text, optional image
 * bytes and metadata, plus the operations the editor applies to it. Moving and resizing transform
 * the bounding box, traces and marker zones together, and RecalculeazaDreptunghiul derives the box
 * from traces or zones after they change. Frame types use Rotatie, with AxeCadru and CadruLaPdf
 * mapping local frame coordinates onto the canvas. Atinge hit-tests for erasing. CaJson and
 * DinJson round-trip a compact version-1 JSON that omits the image bytes, author and modification
 * time; DinJson can also rescale geometry to a current box.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Windows;
using System.Windows.Media;

namespace VelviLin.Core.PdfEditor.Adnotari;

/// <summary>
/// O adnotare PDF: forma grafică desenată de utilizator. Coordonatele se
/// stochează în spațiul canvasului (echivalentul PDF-ului u, y în jos).
/// </summary>
public sealed class Adnotare
{
    /// <summary>
    /// A hyphenated GUID string. Cloneaza keeps it unless asked for a new one, and DinJson takes it
    /// from its caller rather than from the JSON.
    /// </summary>
    public string Id { get; set; } = Guid.NewGuid().ToString("D");

    /// <summary>
    /// Tip drives most behaviour: the flags below, the branch taken in RecalculeazaDreptunghiul and
    /// Atinge, and whether CaJson writes Font and MarimeFont.
    /// </summary>
    public TipAdnotare Tip { get; set; }

    /// <summary>Cutia adnotării în coordonate canvas (neafectată de rotație).</summary>
    public Rect Dreptunghi { get; set; }

    /// <summary>Trasee în coordonate canvas (cerneală: unul per tușă).</summary>
    public List<Point[]> Trasee { get; set; } = new();

    /// <summary>Zonele marcajelor (evidențiere/subliniere/tăiere): dreptunghiuri.</summary>
    public List<Rect> Zone { get; set; } = new();

    /// <summary>
    /// Culoare is always written to JSON. Umplere and CuloareChenar are omitted from it when null
    /// because the serializer options ignore null values.
    /// </summary>
    public Color Culoare { get; set; } = Colors.Red;
    public Color? Umplere { get; set; }
    public Color? CuloareChenar { get; set; }

    /// <summary>Grosimea traiectului sau a liniei (unități de canvas).</summary>
    public double Grosime { get; set; } = 2;

    /// <summary>Opacitatea întregii adnotări (0.05..1).</summary>
    public double Opacitate { get; set; } = 1;

    // === Proprietăți text (notița, caseta, conținutul stampilei) ===
    public string Text { get; set; } = "";
    public string Font { get; set; } = "Segoe UI";
    public double MarimeFont { get; set; } = 12;
    public bool Aldin { get; set; }
    public bool Cursiv { get; set; }
    public AliniereText Aliniere { get; set; } = AliniereText.Stanga;

    // === Imagine (semnătura) ===
    public byte[]? Imagine { get; set; }

    /// <summary>Unghiul de rotație al cadrului (grade, în sensul orar, pe ecran).</summary>
    public int Rotatie { get; set; }

    /// <summary>
    /// CaJson writes neither Autor nor Modificata. After DinJson, Autor is empty and Modificata is
    /// the load time; Creata is stored only to whole seconds.
    /// </summary>
    public string Autor { get; set; } = "";
    public DateTime Creata { get; set; } = DateTime.Now;
    public DateTime Modificata { get; set; } = DateTime.Now;

    /// <summary>Adnotările text (notiță, casetă) au cadru redimensionabil cu rotație.</summary>
    public bool AreCadru => Tip is TipAdnotare.Notita or TipAdnotare.CasetaText
        or TipAdnotare.Stampila or TipAdnotare.Imagine or TipAdnotare.Semnatura;

    /// <summary>Marcajele nu au mâini de redimensionare.</summary>
    public bool EsteMarcaj => Tip is TipAdnotare.Evidentiere or TipAdnotare.Subliniere or TipAdnotare.Taiere;

    public bool EsteLinie => Tip is TipAdnotare.Linie or TipAdnotare.Sageata;

    /// <summary>
    /// A Notita has a frame (AreCadru) but no resize handles, so its size stays fixed.
    /// </summary>
    public bool SeRedimensioneaza => !EsteMarcaj && Tip != TipAdnotare.Notita;

    public bool PastreazaProportiile => Tip is TipAdnotare.Imagine or TipAdnotare.Semnatura;

    /// <summary>
    /// Display name per type; an enum value not listed here falls back to its member name.
    /// </summary>
    public static string Nume(TipAdnotare tip) => tip switch
    {
        TipAdnotare.Cerneala => "Înscris liber",
        TipAdnotare.Linie => "Linie",
        TipAdnotare.Sageata => "Săgeată",
        TipAdnotare.Dreptunghi => "Casetă",
        TipAdnotare.Elipsa => "Elipsă",
        TipAdnotare.Acoperire => "Chenar de acoperire",
        TipAdnotare.Evidentiere => "Evidențiere",
        TipAdnotare.Subliniere => "Subliniere",
        TipAdnotare.Taiere => "Tăiere",
        TipAdnotare.Notita => "Notiță",
        TipAdnotare.CasetaText => "Casetă de text",
        TipAdnotare.Stampila => "Ștampilă",
        TipAdnotare.Imagine => "Imagine",
        TipAdnotare.Semnatura => "Semnătură",
        _ => tip.ToString(),
    };

    // === Geometria cadrului (text: notiță, casetă, stampilă, semnătură) ===

    /// <summary>Dreptunghiul ne-rotit de pe pagina PDF (dimensiunea nominală).</summary>
    public Size MarimeCadru => Rotatie % 180 != 0
        ? new Size(Dreptunghi.Height, Dreptunghi.Width)
        : new Size(Dreptunghi.Width, Dreptunghi.Height);

    /// <summary>
    /// Axii cadrului în coordonatele canvasului: componenta u pe orizontala ecranului
    /// la rotația dată și v pe verticala ecranului.
    /// </summary>
    public static (Vector U, Vector V) AxeCadru(int rotatie)
    {
        // Normalizes any integer angle into 0..359: -90 becomes 270 and 450 becomes 90. Angles
        // that are not a quarter turn land in the default case, like 0.
        rotatie = (rotatie % 360 + 360) % 360;
        // Each case returns two unit vectors along the canvas axes. At 0 the v vector is (0,-1),
        // pointing up on screen because canvas y grows downward, which matches the upward v of the
        // local frame.
        return rotatie switch
        {
            90 => (new Vector(0, 1), new Vector(1, 0)),
            180 => (new Vector(-1, 0), new Vector(0, 1)),
            270 => (new Vector(0, -1), new Vector(-1, 0)),
            _ => (new Vector(1, 0), new Vector(0, -1)),
        };
    }

    /// <summary>
    /// Transformarea de la coordonatele cadrului local (unități PDF: originea în
    /// colțul stânga-jos al cutiei ne-rotite, v în sus) la coordonatele canvasului.
    /// </summary>
    public Matrix CadruLaPdf()
    {
        var (u, v) = AxeCadru(Rotatie);
        // For quarter turns MarimeCadru swaps the box's width and height, so local u always spans
        // the unrotated width.
        var marime = MarimeCadru;
        // Originea internă se află la jumătatea cutiei rotite, decalată cu
        // jumătate din marimea ne-rotită pe fiecare axă.
        var origine = new Point(Dreptunghi.X + Dreptunghi.Width / 2, Dreptunghi.Y + Dreptunghi.Height / 2)
            - u * (marime.Width / 2) - v * (marime.Height / 2);
        // Matrix(m11, m12, m21, m22, offsetX, offsetY) maps local (x, y) to origine + x·u + y·v.
        // Example: Rotatie 0 with box (10,20,100,50) gives a centre of (60,45) and an origin of
        // (10,70), the bottom-left corner; local (100,50) maps to (110,20), the top-right corner.
        return new Matrix(u.X, u.Y, v.X, v.Y, origine.X, origine.Y);
    }

    /// <summary>Cutia pentru un cadru de mărime internă și rotație dată, centrată în punct.</summary>
    public static Rect DreptunghiPentruCadru(Point centru, Size cadru, int rotatie)
    {
        // The inverse of MarimeCadru. Example: a 100×50 frame at 90 degrees centred on (0,0) gives
        // the box (-25,-50,50,100).
        var marimePeEcran = rotatie % 180 == 0 ? cadru : new Size(cadru.Height, cadru.Width);
        return new Rect(centru.X - marimePeEcran.Width / 2, centru.Y - marimePeEcran.Height / 2, marimePeEcran.Width, marimePeEcran.Height);
    }

    /// <summary>Lungimea vârfului săgeții.</summary>
    public double LungimeVarf => Math.Max(8, Grosime * 4);

    /// <summary>Recalculează cutia adnotării după modificarea geometriei (traee, zone).</summary>
    public void RecalculeazaDreptunghiul()
    {
        // Markers take their box from the union of their zones. With no zones the stored box is
        // left unchanged.
        if (EsteMarcaj)
        {
            if (Zone.Count > 0)
            {
                // Rect.Empty is the neutral seed for Union. Because Rect is a struct, d is a local
                // copy that is widened and then returned.
                Dreptunghi = Zone.Aggregate(Rect.Empty, (d, r) => { d.Union(r); return d; });
            }

            return;
        }

        // Shapes and frame types keep the box they were given directly.
        if (Tip is not (TipAdnotare.Cerneala or TipAdnotare.Linie or TipAdnotare.Sageata)) return;

        var puncte = Trasee.SelectMany(t => t).ToList();
        if (puncte.Count == 0) return;

        // Padding is half the stroke, plus the arrowhead length for arrows, plus 1. Example:
        // Grosime 2 gives 2 for a Linie and 1 + 8 + 1 = 10 for a Sageata, where LungimeVarf =
        // max(8, 2·4) = 8.
        var grasime = Grosime / 2 + (Tip == TipAdnotare.Sageata ? LungimeVarf : 0) + 1;
        var xMin = puncte.Min(p => p.X) - grasime;
        var yMin = puncte.Min(p => p.Y) - grasime;
        var xMax = puncte.Max(p => p.X) + grasime;
        var yMax = puncte.Max(p => p.Y) + grasime;
        Dreptunghi = new Rect(xMin, yMin, xMax - xMin, yMax - yMin);
    }

    /// <summary>Mută întreaga adnotare (cutie, traee, zone) cu deplasarea dată.</summary>
    public void Muta(Vector d)
    {
        // Rect is a value type, so the code offsets a copy and assigns it back; zones at the loop
        // below use the same pattern.
        var r = Dreptunghi;
        r.Offset(d);
        Dreptunghi = r;
        for (var i = 0; i < Trasee.Count; i++)
        {
            // Each trace is replaced with a new array rather than edited in place.
            Trasee[i] = Trasee[i].Select(p => p + d).ToArray();
        }

        for (var i = 0; i < Zone.Count; i++)
        {
            var z = Zone[i];
            z.Offset(d);
            Zone[i] = z;
        }
    }

    /// <summary>Redimensionează cutia (și geometria internă) în noul dreptunghi.</summary>
    public void Redimensioneaza(Rect nou)
    {
        var vechi = Dreptunghi;
        // When either box has no area the scale factors would be zero or divide by zero, so only
        // the box is replaced and the geometry is left as is.
        if (vechi.Width <= 0 || vechi.Height <= 0 || nou.Width <= 0 || nou.Height <= 0)
        {
            Dreptunghi = nou;
            return;
        }

        var sx = nou.Width / vechi.Width;
        var sy = nou.Height / vechi.Height;
        // Maps points relative to the old top-left corner. Example: old (0,0,100,50) and new
        // (10,10,200,100) give sx = sy = 2, so (50,25) becomes (110,60).
        Point Map(Point p) => new(nou.X + (p.X - vechi.X) * sx, nou.Y + (p.Y - vechi.Y) * sy);

        for (var i = 0; i < Trasee.Count; i++)
        {
            Trasee[i] = Trasee[i].Select(Map).ToArray();
        }

        for (var i = 0; i < Zone.Count; i++)
        {
            // Zones are mapped by two opposite corners; the scale factors are positive, so the
            // corner order is kept.
            Zone[i] = new Rect(Map(Zone[i].TopLeft), Map(Zone[i].BottomRight));
        }

        Dreptunghi = nou;
    }

    /// <summary>Testul de atingere pentru ștergerea gumei/gumă: distanța maximă față de segmente.</summary>
    public bool Atinge(Point p, double toleranta)
    {
        // Quick rejection: a point outside the box grown by the tolerance can never hit.
        var d = Dreptunghi;
        d.Inflate(toleranta, toleranta);
        if (!d.Contains(p)) return false;

        switch (Tip)
        {
            case TipAdnotare.Cerneala or TipAdnotare.Linie or TipAdnotare.Sageata:
                // A hit counts within half the stroke width plus the tolerance of any segment.
                var grasime = Grosime / 2 + toleranta;
                foreach (var traseu in Trasee)
                {
                    // A one-point trace is a dot with no segment, so it is tested by its distance
                    // to that point.
                    if (traseu.Length == 1 && (traseu[0] - p).Length <= grasime) return true;
                    for (var i = 1; i < traseu.Length; i++)
                    {
                        if (DistantaPaDreapta(p, traseu[i - 1], traseu[i]) <= grasime) return true;
                    }
                }

                // For arrows the head is treated as a circle around the last point of the first
                // trace, with radius LungimeVarf plus the tolerance.
                if (Tip == TipAdnotare.Sageata && Trasee.Count > 0 && Trasee[0].Length >= 2)
                {
                    var final = Trasee[0][^1];
                    return (final - p).Length <= LungimeVarf + toleranta;
                }

                return false;

            case TipAdnotare.Evidentiere or TipAdnotare.Subliniere or TipAdnotare.Taiere:
                return Zone.Any(z =>
                {
                    // z is a copy inside the lambda, so inflating it leaves the stored zones
                    // untouched; only half the tolerance is added.
                    z.Inflate(toleranta / 2, toleranta / 2);
                    return z.Contains(p);
                });

            case TipAdnotare.Dreptunghi or TipAdnotare.Elipsa:
                // A filled shape is hit anywhere in the grown box. An unfilled one is hit only on
                // its border band, found by shrinking the box by Grosime plus the tolerance. If
                // shrinking leaves it empty, the whole box counts.
                if (Umplere != null) return true;
                var interior = Dreptunghi;
                var grasimeChenar = Grosime + toleranta;
                interior.Inflate(-grasimeChenar, -grasimeChenar);
                return interior.IsEmpty || !interior.Contains(p);

            default:
                // Textele și imaginile se șterg în întregime.
                return true;
        }
    }

    /// <summary>
    /// Projects p onto segment ab, using Vector.Multiply as a dot product. Clamping t to 0..1 keeps
    /// the nearest point on the segment, and a near-zero-length segment falls back to the distance
    /// to a.
    /// </summary>
    private static double DistantaPaDreapta(Point p, Point a, Point b)
    {
        var v = b - a;
        var l2 = v.LengthSquared;
        if (l2 < 1e-9) return (p - a).Length;
        var t = Math.Clamp(Vector.Multiply(p - a, v) / l2, 0, 1);
        return (p - (a + t * v)).Length;
    }

    /// <summary>
    /// By default the copy keeps the same Id; idNou gives it a fresh GUID instead.
    /// </summary>
    public Adnotare Cloneaza(bool idNou = false)
    {
        var copia = new Adnotare();
        copia.CopiazaDin(this);
        if (idNou) copia.Id = Guid.NewGuid().ToString("D");
        return copia;
    }

    public void CopiazaDin(Adnotare a)
    {
        Id = a.Id;
        Tip = a.Tip;
        Dreptunghi = a.Dreptunghi;
        // Point arrays are cloned and the zone list is copied, so the geometry is independent of
        // the source. Imagine is a byte array, so its reference is shared.
        Trasee = a.Trasee.Select(t => (Point[])t.Clone()).ToList();
        Zone = a.Zone.ToList();
        Culoare = a.Culoare;
        Umplere = a.Umplere;
        CuloareChenar = a.CuloareChenar;
        Grosime = a.Grosime;
        Opacitate = a.Opacitate;
        Text = a.Text;
        Font = a.Font;
        MarimeFont = a.MarimeFont;
        Aldin = a.Aldin;
        Cursiv = a.Cursiv;
        Aliniere = a.Aliniere;
        Imagine = a.Imagine;
        Rotatie = a.Rotatie;
        Autor = a.Autor;
        Creata = a.Creata;
        Modificata = a.Modificata;
    }

    // === Serializarea în JSON (versiunea 1, compactă, coordonate canvas) ===

    private static readonly JsonSerializerOptions Optiuni = new()
    {
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
        Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
    };

    /// <summary>Model de export liniar (nu se serializează imaginile pixel cu pixel).</summary>
    private sealed class ModelJson
    {
        /// <summary>
        /// A JSON without "v" keeps this initializer value of 1 and is accepted; DinJson rejects
        /// any other value.
        /// </summary>
        [JsonPropertyName("v")] public int Versiune { get; set; } = 1;
        [JsonPropertyName("tip")] public string Tip { get; set; } = "";
        /// <summary>
        /// "r" holds X, Y, Width and Height, each rounded to two decimals.
        /// </summary>
        [JsonPropertyName("r")] public double[] Dreptunghi { get; set; } = Array.Empty<double>();
        [JsonPropertyName("rot")] public int Rotatie { get; set; }
        [JsonPropertyName("c")] public string Culoare { get; set; } = "";
        [JsonPropertyName("u")] public string? Umplere { get; set; }
        [JsonPropertyName("ch")] public string? Chenar { get; set; }
        [JsonPropertyName("g")] public double Grosime { get; set; }
        [JsonPropertyName("o")] public double Opacitate { get; set; } = 1;
        [JsonPropertyName("t")] public string? Text { get; set; }
        [JsonPropertyName("f")] public string? Font { get; set; }
        [JsonPropertyName("fs")] public double MarimeFont { get; set; }
        [JsonPropertyName("b")] public bool Aldin { get; set; }
        [JsonPropertyName("i")] public bool Cursiv { get; set; }
        [JsonPropertyName("al")] public int Aliniere { get; set; }
        /// <summary>
        /// Each trace is flattened to [x0, y0, x1, y1, …].
        /// </summary>
        [JsonPropertyName("tr")] public List<double[]>? Trasee { get; set; }
        [JsonPropertyName("z")] public List<double[]>? Zone { get; set; }
        [JsonPropertyName("cr")] public string? Creata { get; set; }
    }

    /// <summary>
    /// Rounds to two decimals, so 10.456 becomes 10.46.
    /// </summary>
    private static double[] Patrat(Rect d) => new[]
    {
        Math.Round(d.X, 2), Math.Round(d.Y, 2), Math.Round(d.Width, 2), Math.Round(d.Height, 2),
    };

    /// <summary>
    /// Negative sizes are clamped to 0 because a WPF Rect cannot have a negative size. Callers
    /// check that the array has four items.
    /// </summary>
    private static Rect Jos(double[] d) => new(d[0], d[1], Math.Max(0, d[2]), Math.Max(0, d[3]));

    /// <summary>Serializează adnotarea (fără imagini). <paramref name="dreptunghiScris"/> cel actual.</summary>
    public string CaJson(Rect dreptunghiScris)
    {
        // The box written is the argument, not necessarily Dreptunghi. Font and font size are
        // written only for frame types, empty text is left out and opacity keeps three decimals.
        var model = new ModelJson
        {
            Tip = Tip.ToString(),
            Dreptunghi = Patrat(dreptunghiScris),
            Rotatie = Rotatie,
            Culoare = CaText(Culoare),
            Umplere = Umplere is { } u ? CaText(u) : null,
            Chenar = CuloareChenar is { } c ? CaText(c) : null,
            Grosime = Math.Round(Grosime, 2),
            Opacitate = Math.Round(Opacitate, 3),
            Text = string.IsNullOrEmpty(Text) ? null : Text,
            Font = AreCadru ? Font : null,
            MarimeFont = AreCadru ? Math.Round(MarimeFont, 2) : 0,
            Aldin = Aldin,
            Cursiv = Cursiv,
            Aliniere = (int)Aliniere,
            Trasee = Trasee.Count > 0
                ? Trasee.Select(t => t.SelectMany(p => new[] { Math.Round(p.X, 2), Math.Round(p.Y, 2) }).ToArray()).ToList()
                : null,
            Zone = Zone.Count > 0 ? Zone.Select(Patrat).ToList() : null,
            Creata = Creata.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
        };
        return JsonSerializer.Serialize(model, Optiuni);
    }

    /// <summary>
    /// Reconstruiește o adnotare din JSON. Dacă se cunoaște dreptunghiul actual al
    /// paginii ecran de salvare, geometria se adaptează la rezoluția curentă.
    /// </summary>
    public static Adnotare? DinJson(string json, string? id, Rect dreptunghiActual)
    {
        ModelJson model;
        try
        {
            // Deserialize yields null for a JSON null literal. Malformed input raises
            // JsonException, which is turned into a null result below.
            var posibil = JsonSerializer.Deserialize<ModelJson>(json, Optiuni);
            if (posibil == null) return null;
            model = posibil;
        }
        catch (JsonException)
        {
            return null;
        }

        // Enum.TryParse accepts member names, matched case-sensitively here, as well as numeric
        // strings.
        if (model.Versiune != 1 || !Enum.TryParse<TipAdnotare>(model.Tip, out var tip)) return null;
        if (model.Dreptunghi.Length != 4) return null;

        var a = new Adnotare
        {
            Id = string.IsNullOrEmpty(id) ? Guid.NewGuid().ToString("D") : id,
            Tip = tip,
            Dreptunghi = Jos(model.Dreptunghi),
            Rotatie = model.Rotatie,
            Culoare = DinText(model.Culoare) ?? Colors.Red,
            Umplere = model.Umplere is { } us ? DinText(us) : null,
            CuloareChenar = model.Chenar is { } cs ? DinText(cs) : null,
            Grosime = model.Grosime,
            Opacitate = Math.Clamp(model.Opacitate, 0.05, 1),
            Text = model.Text ?? "",
            Font = model.Font ?? "Segoe UI",
            MarimeFont = model.MarimeFont > 0 ? model.MarimeFont : 12,
            Aldin = model.Aldin,
            Cursiv = model.Cursiv,
            Aliniere = (AliniereText)Math.Clamp(model.Aliniere, 0, 2),
            Trasee = model.Trasee?
                .Where(t => t.Length >= 2)
                .Select(t => Enumerable.Range(0, t.Length / 2).Select(i => new Point(t[2 * i], t[2 * i + 1])).ToArray())
                .ToList() ?? new List<Point[]>(),
            Zone = model.Zone?
                .Where(z => z.Length == 4)
                .Select(Jos).ToList() ?? new List<Rect>(),
        };
        // Creata is written without a zone offset, so a successful parse gives an unspecified-kind
        // time; an unparsable value leaves the construction time.
        if (model.Creata != null && DateTime.TryParse(model.Creata, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var creata))
        {
            a.Creata = creata;
        }

        // Adaptarea la rezoluția curentă a ecranului (PDF-urile se deschid adesea la alt zoom).
        if (!dreptunghiActual.IsEmpty && dreptunghiActual.Width > 0 && dreptunghiActual.Height > 0 &&
            (Math.Abs(dreptunghiActual.X - a.Dreptunghi.X) > 0.5 || Math.Abs(dreptunghiActual.Y - a.Dreptunghi.Y) > 0.5 ||
             Math.Abs(dreptunghiActual.Width - a.Dreptunghi.Width) > 0.5 || Math.Abs(dreptunghiActual.Height - a.Dreptunghi.Height) > 0.5))
        {
            a.Redimensioneaza(dreptunghiActual);
        }

        return a;
    }

    /// <summary>Culoarea în format ARGB hexazecimal (#AARRGGBB).</summary>
    public static string CaText(Color c) => $"#{c.A:X2}{c.R:X2}{c.G:X2}{c.B:X2}";

    public static Color? DinText(string? text)
    {
        // Only the nine-character #AARRGGBB form written by CaText is accepted; #RRGGBB or a named
        // colour returns null. A FormatException from the converter also yields null.
        if (text == null || text.Length != 9 || text[0] != '#') return null;
        try
        {
            return (Color)ColorConverter.ConvertFromString(text);
        }
        catch (FormatException)
        {
            return null;
        }
    }
}
