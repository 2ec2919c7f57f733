/*
 * Converts geographic latitude/longitude to Stereo70 plane coordinates and back. The forward path
 * turns degrees into radians, projects them with Proiectie onto the plane, applies the planar
 * Helmert step (rotation, scale, translation) and, when a grid is loaded, adds the correction from
 * CorectieGrid. The inverse path first strips the grid correction by fixed-point iteration, then
 * applies HelmertInvers and ProiectieInversa. The static constructor computes projection constants
 * that every instance shares. Each instance holds its own Helmert parameters and optional grid.
 * Implicit loads the grid file from the install directory once and yields null when the file is
 * missing or unreadable; FaraGrid uses the built-in parameters with no grid.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace VelviLin.Core.DxfEditor.Satellite;

/// <summary>
/// Transformarea ETRS89 ↔ Stereo70: proiecția stereografică oblică pe elipsoid, urmată de o
/// transformare plană (translație, scară, rotație) și, dacă e încărcat un grid RomGEO, de corecția
/// interpolată din acesta.
/// </summary>
public sealed partial class TransformareRomgeo
{
  public const string NumeFisierGrid = "rom_grid3d_25.09.json";

  public const string Atribuire =
      "RomGEO Densified transformation Grid, © Centrul Național de Cartografie (https://cartografie.ro), licență CC BY-ND 4.0 (https://creativecommons.org/licenses/by-nd/4.0/).";

  private const double SemiAxaMare = 6378137.0;
  private const double F = 0.003352810681182319;
  private const double Phi0 = 46.0 * Math.PI / 180;
  private const double Lambda0 = 25.0 * Math.PI / 180;
  private const double K0 = 0.99975;
  private const double FalsEst = 500000.0, FalsNord = 500000.0;

  private static readonly double E2 = 0.006694380022900787; // e² cu apparent flattening GRS80
  private static readonly double Ecc = Math.Sqrt(E2);
  /// <summary>
  /// These constants are computed once in the static constructor and only read afterwards by
  /// Proiectie and ProiectieInversa.
  /// </summary>
  private static readonly double N;
  private static readonly double C;
  private static readonly double SinChi0, CosChi0, TanChi0, Chi0;
  private static readonly double DoiRK0;

  /// <summary>
  /// The word boundaries make the pattern match only a standalone NaN token, so text such as "NaNx"
  /// is left unchanged.
  /// </summary>
  private static readonly Regex NaNSimplu = new(@"\bNaN\b", RegexOptions.CultureInvariant);

  /// <summary>
  /// Computes the constants at the projection origin Phi0. These are the meridian radius m2, the
  /// prime-vertical radius n2, their geometric mean r, the exponent N and the constant C. C is
  /// chosen so that the conformal latitude Chi0 follows from the origin latitude. DoiRK0 is 2·r·K0,
  /// the scale used by both projection directions.
  /// </summary>
  static TransformareRomgeo()
  {
    double sin = Math.Sin(Phi0), cos = Math.Cos(Phi0);
    double w2 = 1 - E2 * sin * sin;
    double m2 = SemiAxaMare * (1 - E2) / Math.Pow(w2, 1.5);
    double n2 = SemiAxaMare / Math.Sqrt(w2);
    double r = Math.Sqrt(m2 * n2);
    N = Math.Sqrt(1 + E2 * Math.Pow(cos, 4) / (1 - E2));
    double isom = (1 + sin) / (1 - sin);
    double t2 = (1 - Ecc * sin) / (1 + Ecc * sin);
    double w = Math.Pow(isom * Math.Pow(t2, Ecc), N);
    double divizor = (w - 1) / (w + 1);
    C = (N + sin) * (1 - divizor) / ((N - sin) * (1 + divizor));
    double ww1 = C * w;
    SinChi0 = (ww1 - 1) / (ww1 + 1);
    Chi0 = Math.Asin(SinChi0);
    CosChi0 = Math.Cos(Chi0);
    TanChi0 = Math.Tan(Chi0);
    DoiRK0 = 2 * r * K0;
  }

  // Parametrii impliciți ai transformării plane: translații (m), diferența de scară (ppm), rotația (arcsec).
  private const double TEImplicit = 119.7358;
  private const double TNImplicit = 31.8051;
  private const double DmImplicit = 0.11559991;
  private const double RzImplicit = -0.22739706;

  /// <summary>
  /// The scale difference is stored as the factor _m and the rotation as its cosine and sine, so
  /// Helmert does no trigonometry per point.
  /// </summary>
  private readonly double _tE, _tN, _m, _cosRz, _sinRz;
  /// <summary>
  /// Both arrays are null when there is no grid, and AreGrid tests only _corectieEst.
  /// </summary>
  private readonly double[]? _corectieEst, _corectieNord;
  private readonly int _randuri, _coloane;
  /// <summary>
  /// This is the grid origin and cell size. In CorectieGrid, easting maps to columns and northing
  /// maps to rows.
  /// </summary>
  private readonly double _minE, _minN, _pasE, _pasN;

  public string Versiune { get; }
  public bool AreGrid => _corectieEst != null;

  /// <summary>Transformarea plană translație+scară+rotație (m, ppm, arcsec).</summary>
  private TransformareRomgeo(double tE, double tN, double dm, double rz,
      string versiune, double[]? corectieEst = null, double[]? corectieNord = null,
      int randuri = 0, int coloane = 0, double minE = 0, double minN = 0,
      double pasE = 1, double pasN = 1)
  {
    _tE = tE;
    _tN = tN;
    // ppm to factor: dm = 0.11559991 gives _m = 1.00000011559991.
    _m = 1 + dm * 1e-6;
    // Converts arcseconds to radians: rz = -0.22739706″ gives about -1.1025e-6 rad.
    double rzRad = rz / 3600 * Math.PI / 180;
    (_cosRz, _sinRz) = (Math.Cos(rzRad), Math.Sin(rzRad));
    Versiune = versiune;
    _corectieEst = corectieEst;
    _corectieNord = corectieNord;
    _randuri = randuri;
    _coloane = coloane;
    _minE = minE;
    _minN = minN;
    _pasE = pasE;
    _pasN = pasN;
  }

  /// <summary>Transformarea cu parametrii impliciți, fără grid de corecție.</summary>
  public static TransformareRomgeo FaraGrid { get; } =
      new(TEImplicit, TNImplicit, DmImplicit, RzImplicit, "parametri impliciți");

  /// <summary>
  /// Lazy runs IncarcaImplicit at most once, on the first read of Implicit, and a null result is
  /// cached like any other.
  /// </summary>
  private static readonly Lazy<TransformareRomgeo?> _implicit = new Lazy<TransformareRomgeo?>(IncarcaImplicit);

  public static TransformareRomgeo? Implicit => _implicit.Value;

  private static TransformareRomgeo? IncarcaImplicit()
  {
    string cale = Path.Combine(AppPaths.InstallDir, nameof(VelviLin), nameof(TransformareRomgeo), NumeFisierGrid);
    try
    {
      if (!File.Exists(cale))
      {
        AppPaths.Log(nameof(TransformareRomgeo), $"Gridul RomGEO {NumeFisierGrid} lipsește: {cale} — se folosesc parametrii impliciți.");
        return null;
      }
      // Any exception from reading or parsing is caught below, logged, and turned into null.
      return DinFisier(cale);
    }
    catch (Exception e)
    {
      AppPaths.Log(nameof(TransformareRomgeo), $"Nu s-a putut citi gridul {cale}: {e.Message} — se folosesc parametrii impliciți.");
      return null;
    }
  }

  public static TransformareRomgeo DinFisier(string cale) => DinJson(File.ReadAllText(cale));

  /// <summary>Citește parametrii transformării și cele două componente ale gridului de corecție
  /// (est, nord) dintr-un JSON RomGEO. Valorile lipsă (<see langword="null"/> în JSON) devin
  /// <see cref="double.NaN"/>.</summary>
  public static TransformareRomgeo DinJson(string json)
  {
    // JSON has no NaN literal, so a bare NaN is replaced by null before parsing; without this step
    // JsonDocument.Parse throws.
    using var doc = JsonDocument.Parse(NaNSimplu.Replace(json, "null"));
    var date = doc.RootElement;
    // The Helmert parameters and the grid come from two separate branches of the JSON, and
    // GetProperty throws when either path is absent.
    var grupCt = date.GetProperty("3d_placeholder").GetProperty("regridder").GetProperty("inverted_3d_for_regridder_30.05");

    var grup = date.GetProperty("grids").GetProperty("placeholder");
    var cCt3D = grup.GetProperty("CT_3D");
    int randuri = cCt3D.GetProperty("count_lat").GetInt32();
    int coloane = cCt3D.GetProperty("count_lon").GetInt32();
    var componente = grup.GetProperty("z");
    // The first component is the east correction and the second is the north correction. Any other
    // count is rejected.
    if (componente.GetArrayLength() != 2) throw new InvalidDataException("Corecția trebuie să aibă exact două componente (est, nord).");
    double[] corectieEst = CitesteMatrice(componente[0], randuri, coloane);
    double[] corectieNord = CitesteMatrice(componente[1], randuri, coloane);
    // When CT_3D has the entry, the version string is two zero-padded numbers, for example 5 and 3
    // give "05.03". Otherwise it falls back to a string property, or to "necunoscută" when that
    // property is null.
    string versiune = date.TryGetProperty("CT_3D", out var ct3DRadacina) && ct3DRadacina.TryGetProperty("placeholder_rompos_29.09", out var sVers)
        ? $"{sVers.GetProperty("date").GetInt32():D2}.{sVers.GetProperty("version").GetInt32():D2}"
        : date.GetProperty("3d_placeholder").GetProperty("placeholder").GetString() ?? "necunoscută";

    // The mapping is t_x→tE, t_y→tN, min_lon→minE, min_lat→minN, step_lon→pasE and step_lat→pasN.
    return new TransformareRomgeo(grupCt.GetProperty("t_x").GetDouble(), grupCt.GetProperty("t_y").GetDouble(),
        grupCt.GetProperty("scale_difference").GetDouble(), grupCt.GetProperty("rotation_z").GetDouble(),
        versiune, corectieEst, corectieNord, randuri, coloane,
        cCt3D.GetProperty("min_lon").GetDouble(), cCt3D.GetProperty("min_lat").GetDouble(),
        cCt3D.GetProperty("step_lon").GetDouble(), cCt3D.GetProperty("step_lat").GetDouble());
  }

  private static double[] CitesteMatrice(JsonElement e, int randuri, int coloane)
  {
    // The grid is stored row-major, so cell (r, c) is at index r·coloane + c, and the shape is checked
    // strictly so that indexing can never go out of range.
    if (e.GetArrayLength() != randuri) throw new InvalidDataException($"Corecția are {e.GetArrayLength()} rânduri în loc de {randuri}.");
    // The array holds randuri·coloane cells, for example 120 rows by 200 columns give 24000
    // doubles.
    var valori = new double[randuri * coloane];
    int i = 0;
    foreach (var rand in e.EnumerateArray())
    {
      if (rand.GetArrayLength() != coloane) throw new InvalidDataException($"Rândul {i} nu are numărul așteptat de coloane ({coloane}).");
      int c = 0;
      // A null cell becomes NaN, so a hole in the grid stays distinguishable from a zero
      // correction.
      foreach (var el in rand.EnumerateArray()) valori[i * coloane + c++] = el.ValueKind == JsonValueKind.Null ? double.NaN : el.GetDouble();
      i++;
    }

    return valori;
  }

  /// <summary>
  /// Groups the grid array, its column count and the window anchor (r, c) that ValoareGrid reads.
  /// LayoutKind.Auto lets the runtime choose the field order.
  /// </summary>
  [StructLayout(LayoutKind.Auto)]
  private struct FereastraGrid
  {
    public double[] grid; public int r, coloane, c;
  }

  /// <summary>
  /// Latitudine/longitudine (grade zecimale) → Stereo70 (est, nord, m).
  /// Returnează dacă s-a aplicat corecția RomGEO (<c>false</c> fără grid sau în afara zonei
  /// de acoperire a gridului).
  /// </summary>
  public bool EtrsLaStereo70(double latitudine, double longitudine, out double est, out double nord)
  {
    // Despite the tuple names, Proiectie returns easting and northing in metres.
    var (phi, lambda) = Proiectie(latitudine * Math.PI / 180, longitudine * Math.PI / 180);
    Helmert(phi, lambda, out est, out nord);
    // Without a correction, est/nord keep the Helmert result and the method reports false.
    if (!CorectieGrid(est, nord, out var e, out var n)) return false;
    est += e;
    nord += n;
    return true;
  }

  /// <summary>
  /// Stereo70 (m) → latitudine/longitudine (grade zecimale). Corecția gridului se inversează
  /// iterativ. Returnează dacă s-a aplicat corecția RomGEO (vezi <see cref="EtrsLaStereo70"/>).
  /// </summary>
  public bool Stereo70LaEtrs(double est, double nord, out double latitudine, out double longitudine)
  {
    // Solves e + corr(e, n) = est by fixed-point iteration. It starts at the input, then subtracts
    // the correction found at the current estimate. It stops when a step moves less than 1e-9 m in
    // both axes, or after 10 steps.
    double e = est, n = nord;
    bool aplicat = AreGrid;
    for (int i = 0; aplicat && i < 10; i++)
    {
      // If the correction fails at any step, the whole result falls back to the uncorrected input
      // and reports false.
      if (!CorectieGrid(e, n, out var eUnde, out var nUnde)) { aplicat = false; e = est; n = nord; break; }
      double e2 = est - eUnde, n2 = nord - nUnde;
      bool convergenta = Math.Abs(e2 - e) < 1e-9 && Math.Abs(n2 - n) < 1e-9;
      (e, n) = (e2, n2);
      if (convergenta) break;
    }

    // HelmertInvers yields plane metres, not angles; ProiectieInversa takes them as easting and
    // northing.
    HelmertInvers(e, n, out var phiR, out var lambdaR);
    var (phi, lambda) = ProiectieInversa(phiR, lambdaR);
    latitudine = phi * 180 / Math.PI;
    longitudine = lambda * 180 / Math.PI;
    return aplicat;
  }

  /// <summary>Elipsoid→Stereo70 (radiani → m).</summary>
  private static (double Phi, double Lambda) Proiectie(double phi, double lambda)
  {
    // Computes the conformal latitude from the isometric latitude: divizor is sin χ and cosChi is
    // cos χ. It then applies the oblique stereographic formulas on the conformal sphere, with
    // longitude scaled by N.
    double sin = Math.Sin(phi);
    double isom = (1 + sin) / (1 - sin);
    double t2 = (1 - Ecc * sin) / (1 + Ecc * sin);
    double w = C * Math.Pow(isom * Math.Pow(t2, Ecc), N);
    double divizor = (w - 1) / (w + 1);
    double cosChi = Math.Sqrt(1 - divizor * divizor);
    double diferentaLongitudine = N * (lambda - Lambda0);
    double cosDif = Math.Cos(diferentaLongitudine);
    double divizorStereo70 = 1 + divizor * SinChi0 + cosChi * CosChi0 * cosDif;
    return (FalsEst + DoiRK0 * cosChi * Math.Sin(diferentaLongitudine) / divizorStereo70,
            FalsNord + DoiRK0 * (divizor * CosChi0 - cosChi * SinChi0 * cosDif) / divizorStereo70);
  }

  /// <summary>Stereo70→elipsoid, analitic: inversa proiecției stereografice oblice urmată de inversa conformei.</summary>
  private static (double Phi, double Lambda) ProiectieInversa(double est, double nord)
  {
    double e = est - FalsEst, n = nord - FalsNord;
    // fix and d are fixed offsets along the northing axis. The two arctangents of e against them
    // give the angles t1 and t2, from which chi and lambda follow in closed form.
    double fix = DoiRK0 * Math.Tan(Math.PI / 4 - Chi0 / 2);
    double d = 2 * DoiRK0 * TanChi0 + fix;
    double t2 = Math.Atan(e / (d + n));
    double t1 = Math.Atan(e / (fix - n)) - t2;
    double chi = Chi0 + 2 * Math.Atan((n - e * Math.Tan(t1 / 2)) / DoiRK0);
    double lambda = Lambda0 + (t1 + 2 * t2) / N;
    double sin = Math.Sin(chi);
    // v is the ellipsoidal isometric latitude that matches chi, and the next line gives the
    // spherical first guess of phi.
    double v = 0.5 * Math.Log((1 + sin) / (C * (1 - sin))) / N;
    double phi = 2 * Math.Atan(Math.Exp(v)) - Math.PI / 2;
    // Newton-style refinement of phi until the isometric latitude of phi equals v. It runs for at
    // most 50 steps and stops once a step changes phi by less than 1e-14 rad.
    for (int i = 0; i < 50; i++)
    {
      double sinPhi = Math.Sin(phi);
      double t4 = Math.Log(Math.Tan(phi / 2 + Math.PI / 4) * Math.Pow((1 - Ecc * sinPhi) / (1 + Ecc * sinPhi), Ecc / 2));
      const double tol = 1e-14;
      double phiNext = phi - (t4 - v) * Math.Cos(phi) * (1 - E2 * sinPhi * sinPhi) / (1 - E2);
      bool convergenta = Math.Abs(phiNext - phi) < tol;
      phi = phiNext;
      if (convergenta) break;
    }

    return (phi, lambda);
  }

  private void Helmert(double est, double nord, out double estR, out double nordR)
  {
    // A 2D similarity transform: rotate by rz, scale by _m, then translate.
    estR = _m * (_cosRz * est - _sinRz * nord) + _tE;
    nordR = _m * (_sinRz * est + _cosRz * nord) + _tN;
  }

  private void HelmertInvers(double est, double nord, out double estR, out double nordR)
  {
    // Undoes Helmert in reverse order: subtract the translation, rotate by −rz, then divide by _m.
    double x = est - _tE, y = nord - _tN;
    estR = (_cosRz * x + _sinRz * y) / _m;
    nordR = (-_sinRz * x + _cosRz * y) / _m;
  }

  /// <summary>Interpolează corecția (est, nord) din grid la o coordonată Stereo70.</summary>
  private bool CorectieGrid(double estUnde, double nordUnde, out double eCorectie, out double nCorectie)
  {
    // The outputs are zeroed first, so every false return leaves both corrections at 0.
    eCorectie = nCorectie = 0;
    if (_corectieEst == null || _corectieNord == null) return false;
    // Fractional grid indices: with _minE = 100000, _pasE = 1000 and estUnde = 123450, fx = 23.45,
    // which gives c0 = 23 and fc = 0.45.
    double fx = (estUnde - _minE) / _pasE, fy = (nordUnde - _minN) / _pasN;
    if (double.IsNaN(fx) || double.IsNaN(fy)) return false;
    int c0 = (int)Math.Floor(fx), r0 = (int)Math.Floor(fy);
    // Bicubic interpolation reads cells c0−1..c0+2 and r0−1..r0+2, hence the bounds. With _coloane
    // = 10, c0 may range only over 1..7.
    if (c0 < 1 || c0 + 2 >= _coloane || r0 < 1 || r0 + 2 >= _randuri) return false;
    double fc = fx - c0, fr = fy - r0;
    // && short-circuits, so when the east interpolation fails, the north one is skipped and
    // nCorectie stays 0.
    return InterpoleazaBicubic(_corectieEst, c0, r0, fc, fr, out eCorectie) && InterpoleazaBicubic(_corectieNord, c0, r0, fc, fr, out nCorectie);
  }

  /// <summary>
  /// The indices c and r are relative to the window: c = 0 is the column before fereastra.c, and the valid
  /// range is 0..3.
  /// </summary>
  private static double ValoareGrid(int c, int r, ref FereastraGrid fereastra) => fereastra.grid[(fereastra.r - 1 + r) * fereastra.coloane + (fereastra.c - 1 + c)];
}
