using System.Windows.Media;
using DxfClasses;
using VelviLin.Helpers;

namespace DocumentManager;

/// <summary>
/// O parte din care se constituie repartiția. Primește parcele (Rezultat) până la aria
/// măsurată, apoi i se aplică aria în intravilan.
/// </summary>
public sealed class ParteRepartitie
{
  public required int Id { get; init; }

  public required int ArieMasurata { get; init; }
  public required int ArieIntravilan { get; init; }
  public required int ArieCladiri { get; init; }

  public bool AreCladiri => ArieCladiri > 0;

  /// <summary>Arie deja repartizată spre această parte, în repartiția ce se construiește.</summary>
  internal int Repartizat => Rezultat.Sum(d => d.Area);
  internal int Ramas => ArieMasurata - Repartizat;
  internal int CcRepartizat => Rezultat.Where(d => d.useCat == baa.cal.iu()).Sum(d => d.Area);

  public List<Parcel> Rezultat { get; } = new();
}

public static class RepartitieParti
{
  /// <summary>
  /// Repartizează sursa în parti:
  ///   1) plafonul cc per parte, proporțional cu aria clădirilor;
  ///   2) acoperirea plafonului cc din parcelele cc ale sursei;
  ///   3) restul: întâi parcela întreagă care se potrivește cel mai bine cu suprafața rămasă a
  ///      unei parti, apoi fragmentare;
  ///   4) ce nu se poate acoperi devine arie necartată;
  ///   5) finalizarea fiecărei parti (intravilan, ajustare la arie măsurată, renumerotare).
  /// </summary>
  public static void Imparte(IReadOnlyList<Parcel> sursa, List<ParteRepartitie> parti, string descriereGrup)
  {
    if (parti.Count == 0)
      return;
    int total = parti.Sum(g => g.ArieMasurata);
    if (total <= 0)
      return;

    // Bucată de lucru — sursa nu se atinge.
    var rest = sursa.Select(d => new Parcel(d)).Where(d => d.Area > 0).ToList();
    if (rest.Count == 0)
      return;

    // Scales the copies so their sum matches the parts' measured total before any allocation.
    AriiParcele.AjusteazaLaTotal(rest, total);
    if (rest.Count == 0)
      return;

    // Plafonul cc per parte. null = nicio parte cu clădiri — se umple fără plafon.
    var plafon = BucatesteCCDupaPlafon(rest, parti, descriereGrup);
    // A null cap means cc is present but no part has buildings; all filling then runs uncapped.
    if (plafon != null)
      BucatesteCCDupaPlafon(rest, parti, plafon);

    Umple(rest, parti, plafon);

    // Ce rămâne nealocat din cauza plafonului se mai împarte o dată, fără plafon.
    if (rest.Any(d => d.Area > 0))
    {
      // Leftover parcels with parts still short means the cap blocked them; the second pass
      // ignores it.
      if (parti.Any(g => g.Ramas > 0))
      {
        MessageManager.SendMessage($"{descriereGrup}: s-a mers peste limita cc la ultima parte.", Brushes.Orange);
        Umple(rest, parti, plafon: null);
      }
    }

    ImparteArieNecarte(parti, descriereGrup);
    Finalizeaza(parti);
  }

  /// <summary>Plafon per parte: cc-ul sursei se împarte proporțional cu aria clădirilor, fără a
  /// depăși aria măsurată a parti; unitățile rămase din rotunjire merg la partile cu fracția cea
  /// mai mare. null dacă există cc, dar nicio parte nu are clădiri.</summary>
  static Dictionary<int, int>? BucatesteCCDupaPlafon(List<Parcel> rest, List<ParteRepartitie> parti, string descriereGrup)
  {
    var plafon = parti.ToDictionary(g => g.Id, g => 0);
    int ccTotal = rest.Where(d => d.useCat == baa.cal.iu()).Sum(d => d.Area);
    if (ccTotal <= 0)
      return plafon;

    var cuCladiri = parti.Where(g => g.AreCladiri).ToList();
    if (cuCladiri.Count == 0)
    {
      MessageManager.SendMessage($"{descriereGrup}: nu sunt date măsurate în repartiție — se merge tot cu aviz.", Brushes.Yellow);
      return null;
    }

    int totalCladiri = cuCladiri.Sum(g => g.ArieCladiri);
    var fractii = new List<(int Id, double Fractie)>();
    int alocat = 0;
    foreach (var parte in cuCladiri)
    {
      // Example: cc total 100, building areas 30 and 70 give shares 30.0 and 70.0; with 50 and 50
      // on cc 101 each gets 50, and the leftover unit goes to the lower Id.
      double cota = (double)ccTotal * parte.ArieCladiri / totalCladiri;
      // A part's cap never exceeds its measured area, so some cc may stay unallocated here.
      int parteCC = Math.Min((int)Math.Floor(cota), parte.ArieMasurata);
      plafon[parte.Id] = parteCC;
      alocat += parteCC;
      fractii.Add((parte.Id, cota - Math.Floor(cota)));
    }

    // Leftover rounding units go one each to the largest fractional remainders, ties by Id,
    // skipping parts already at their measured area.
    foreach (var (id, _) in fractii.OrderByDescending(f => f.Fractie).ThenBy(f => f.Id))
    {
      if (alocat >= ccTotal)
        break;
      var parte = cuCladiri.First(g => g.Id == id);
      if (plafon[id] < parte.ArieMasurata)
      {
        plafon[id]++;
        alocat++;
      }
    }

    return plafon;
  }

  /// <summary>Acoperă plafonul cc al fiecărei parti din parcelele cc: întâi cea mai mare parcelă
  /// care încape întreagă, altfel un fragment din cea mai mare parcelă cc.</summary>
  static void BucatesteCCDupaPlafon(List<Parcel> rest, List<ParteRepartitie> parti, Dictionary<int, int> plafon)
  {
    // Largest caps are served first so they get the biggest whole cc parcels.
    foreach (var parte in parti.Where(g => plafon.GetValueOrDefault(g.Id) > 0).OrderByDescending(g => plafon[g.Id]).ThenBy(g => g.Id))
    {
      // Cover only what the part still has room for, even if its cap is higher.
      int deAcoperit = Math.Min(plafon[parte.Id], parte.Ramas);
      while (deAcoperit > 0)
      {
        var parceleCC = rest.Where(d => d.Area > 0 && d.useCat == baa.cal.iu()).ToList();
        if (parceleCC.Count == 0)
          break;

        var intreaga = parceleCC.Where(d => d.Area <= deAcoperit).OrderByDescending(d => d.Area).FirstOrDefault();
        if (intreaga != null)
        {
          parte.Rezultat.Add(new Parcel(intreaga));
          deAcoperit -= intreaga.Area;
          intreaga.Area = 0;
        }
        else
        {
          var ceaMaiMare = parceleCC.OrderByDescending(d => d.Area).First();
          // No cc parcel fits whole, so the largest is split and the remainder stays in the pool.
          parte.Rezultat.Add(new Parcel(ceaMaiMare) { Area = deAcoperit });
          ceaMaiMare.Area -= deAcoperit;
          deAcoperit = 0;
        }
      }
    }
  }

  static void Umple(List<Parcel> rest, List<ParteRepartitie> pardE, Dictionary<int, int>? plafon)
  {
    List<Parcel> disponibile;
    List<ParteRepartitie> deUmplut;
    // Loops while either step places something; whole parcels are always tried before splitting.
    do
    {
      disponibile = rest.Where(d => d.Area > 0).ToList();
      deUmplut = pardE.Where(g => g.Ramas > 0).ToList();
      if (disponibile.Count == 0 || deUmplut.Count == 0)
        return;
    } while (PotrivireIntreaga(disponibile, deUmplut, plafon) || Fragmenteaza(disponibile, deUmplut, plafon));
  }

  /// <summary>Parcela întreagă care lasă cel mai mic gol relativ într-o parte; la egalitate, cea mai mare.</summary>
  static bool PotrivireIntreaga(List<Parcel> rest, List<ParteRepartitie> pardE, Dictionary<int, int>? plafon)
  {
    Parcel? aleasa = null;
    ParteRepartitie? parteAleasa = null;
    double golMinim = double.MaxValue;
    foreach (var parte in pardE)
      foreach (var d in rest)
        if (d.Area <= parte.Ramas && PoatePrimi(d, parte, d.Area, plafon))
        {
          // The gap is relative to what remains, so a 10 into 10 (gap 0) beats 90 into 100 (gap
          // 0.1).
          double gol = (double)(parte.Ramas - d.Area) / parte.Ramas;
          // The aleasa null check means the first candidate is taken only through the strict
          // comparison, which double.MaxValue always satisfies.
          if (gol < golMinim || gol == golMinim && aleasa != null && d.Area > aleasa.Area)
          {
            golMinim = gol;
            aleasa = d;
            parteAleasa = parte;
          }
        }

    if (aleasa == null || parteAleasa == null)
      return false;

    parteAleasa.Rezultat.Add(new Parcel(aleasa));
    aleasa.Area = 0;
    return true;
  }

  /// <summary>Partea cu cel mai mult rămas ia un fragment, întâi din parcelele care nu sunt cc,
  /// cele mai mari întâi.</summary>
  static bool Fragmenteaza(List<Parcel> rest, List<ParteRepartitie> pardE, Dictionary<int, int>? plafon)
  {
    foreach (var parte in pardE.OrderByDescending(g => g.Ramas).ThenBy(g => g.Id))
    {
      // A part with at least one unit of capacity for a parcel qualifies; cc parcels are filtered
      // by the remaining cap.
      var candidati = rest.Where(d => PoatePrimi(d, parte, 1, plafon)).ToList();
      if (candidati.Count == 0)
        continue;

      // Non-cc parcels are preferred so cc stays available for parts whose cap needs it.
      var d = candidati.OrderBy(d => d.useCat == baa.cal.iu() ? 1 : 0).ThenByDescending(d => d.Area).First();
      int arie = Math.Min(parte.Ramas, d.Area);
      arie = Math.Min(arie, CapacitateaParte(d, parte, plafon));
      if (arie > 0)
      {
        parte.Rezultat.Add(new Parcel(d) { Area = arie });
        d.Area -= arie;
        return true;
      }
    }
    return false;
  }

  static bool PoatePrimi(Parcel d, ParteRepartitie parte, int arie, Dictionary<int, int>? plafon) =>
    CapacitateaParte(d, parte, plafon) >= arie;

  /// <summary>Cât poate lua partea din parcelă: pentru cc, cel mult cât mai permite plafonul.</summary>
  static int CapacitateaParte(Parcel d, ParteRepartitie parte, Dictionary<int, int>? plafon)
  {
    if (plafon == null || d.useCat != baa.cal.iu())
      return parte.Ramas;

    int plafonParte = plafon.GetValueOrDefault(parte.Id);
    // Can be zero or negative once the cap is reached, which excludes cc parcels for that part.
    return Math.Min(parte.Ramas, plafonParte - parte.CcRepartizat);
  }

  /// <summary>Partile rămase incomplete primesc o parcelă de arie necartată pentru diferență.</summary>
  static void ImparteArieNecarte(List<ParteRepartitie> parti, string descriereGrup)
  {
    var incomplete = parti.Where(g => g.Ramas > 0).ToList();
    if (incomplete.Count == 0)
      return;

    string useCat = AriiParcele.UseCatImplicit();
    foreach (var parte in incomplete)
      parte.Rezultat.Add(new Parcel(parte.Ramas, useCat, false, (parte.Rezultat.Count + 1).ToString()));

    MessageManager.SendMessage(
      $"{descriereGrup}{baa.cal.KQ()}{string.Join(baa.cal.aQ(), incomplete.Select(g => g.Id))}{baa.cal.Kq()}{useCat}{baa.cal.Gp()}",
      Brushes.Yellow);
  }

  static void Finalizeaza(List<ParteRepartitie> parti)
  {
    foreach (var parte in parti)
    {
      // Whole parcels moved earlier leave zero-area entries only in the pool, but fragments may
      // also end at zero.
      parte.Rezultat.RemoveAll(d => d.Area <= 0);
      AriiParcele.AplicaIntravilan(parte.Rezultat, parte.ArieIntravilan);
      // Adjusts the part to its measured area after intravilan is applied.
      AriiParcele.AjusteazaLaTotal(parte.Rezultat, parte.ArieMasurata);
      AriiParcele.Renumeroteaza(parte.Rezultat);
    }
  }
}
