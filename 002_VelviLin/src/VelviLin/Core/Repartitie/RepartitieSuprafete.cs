using System;
using System.Collections.Generic;
using System.Linq;

namespace VelviLin.Core.Repartitie;

/*
 * Împarte suprafețele surselor pe parcelele cerute de ținte, în cinci pași.
 * Fiecare sursă are un buget și o rezervă. Fiecare parcelă cere o suprafață
 * și poate primi de la un număr limitat de surse. Perechile cu suprapunere
 * reală au întâietate, celelalte se aleg după distanță.
 */
public static class RepartitieSuprafete
{
    private const double Eps = 1e-6;

    public static Rezultat Ruleaza(IReadOnlyList<Sursa> surse,
        IReadOnlyList<Tinta> tinte, IReadOnlyList<Pereche> perechi,
        Optiuni? optiuni = null)
    {
        optiuni ??= new Optiuni();
        var m = new Motor(surse, tinte, perechi, optiuni);
        m.PasulNevoie();        // pasul 1 — alocare proporțională pe suprapunerile reale
        m.PasulRezerva();       // pasul 2 — completarea deficitelor, și din rezerve
        m.PasulReincarcare();   // pasul 3 — schimburi ca să se elibereze sursele epuizate
        m.PasulOrfane();        // pasul 4 — sursele nefolosite se atașează unei parcele
        m.PasulComasare();      // pasul 5 — contribuțiile sub prag și comasările
        return m.Construieste();
    }

    private sealed class Motor
    {
        // restul din fiecare sursă, ceea ce mai pot da pe total
        private readonly double[] _ramas;
        private readonly double[] _rezerva;
        // cât primește fiecare parcelă din fiecare sursă
        private readonly Dictionary<int, double>[] _alocat;
        // partea din alocarea fiecărei parcele luată din rezerva sursei
        private readonly Dictionary<int, double>[] _dinRezerva;
        // parcelele servite de fiecare sursă
        private readonly HashSet<int>[] _serveste;
        // perechile posibile ale fiecărei parcele
        private readonly List<Pereche>[] _candidati;
        // cea mai mare suprapunere reală a fiecărei surse
        private readonly double[] _ceaMaiBunaDovada;
        // parcelele fiecărei surse, după suprapunere descrescătoare
        private readonly List<int>[] _tinteAleSursei;
        // cât se suprapune fiecare parcelă cu sursa, indexat ca `_suprapunere[tinta][sursa]`
        private readonly Dictionary<int, double>[] _suprapunere;
        private readonly bool[] _obligatorie;
        private readonly bool[] _largita;
        private readonly Rezultat _rezultat;
        private readonly IReadOnlyList<Sursa> _surse;
        private readonly IReadOnlyList<Tinta> _tinte;
        private readonly Optiuni _optiuni;

        public Motor(IReadOnlyList<Sursa> surse, IReadOnlyList<Tinta> tinte, IReadOnlyList<Pereche> perechi, Optiuni optiuni)
        {
            _rezultat = new Rezultat();

            _surse = surse; _tinte = tinte; _optiuni = optiuni;
            // Negative budgets and reserves are clamped to zero, so a source can never have a
            // negative amount left.
            _ramas = surse.Select(s => Math.Max(0, s.Buget)).ToArray();
            _rezerva = surse.Select(s => Math.Max(0, s.Rezerva)).ToArray();
            _dinRezerva = Enumerable.Range(0, tinte.Count).Select(_ => new Dictionary<int, double>()).ToArray();
            _alocat = Enumerable.Range(0, tinte.Count).Select(_ => new Dictionary<int, double>()).ToArray();
            _serveste = Enumerable.Range(0, surse.Count).Select(_ => new HashSet<int>()).ToArray();
            _candidati = Enumerable.Range(0, tinte.Count).Select(_ => new List<Pereche>()).ToArray();
            _suprapunere = Enumerable.Range(0, tinte.Count).Select(_ => new Dictionary<int, double>()).ToArray();
            _ceaMaiBunaDovada = new double[surse.Count];
            _tinteAleSursei = Enumerable.Range(0, surse.Count).Select(_ => new List<int>()).ToArray();
            _largita = new bool[tinte.Count];
            _obligatorie = surse.Select(s => s.TrebuieFolosita).ToArray();

            foreach (var p in perechi)
            {
                // Pairs that point outside the source or parcel lists are skipped silently, so a
                // bad index never throws here.
                if (p.Sursa < 0 || p.Sursa >= surse.Count || p.Tinta < 0 || p.Tinta >= tinte.Count) continue;
                _candidati[p.Tinta].Add(p);
                // If the same pair appears twice, both entries stay as candidates but only the
                // last overlap is kept in this map, and that value is what the later reality
                // checks read.
                _suprapunere[p.Tinta][p.Sursa] = p.Suprapunere;
                // doar suprapunerile reale contează ca dovadă
                if (EsteReala(p))
                    _ceaMaiBunaDovada[p.Sursa] = Math.Max(_ceaMaiBunaDovada[p.Sursa], p.Suprapunere);
            }
            // după suprapunere descrescătoare, apoi după distanță
            foreach (var grup in perechi.Where(p => p.Sursa >= 0 && p.Sursa < surse.Count
                && p.Tinta >= 0 && p.Tinta < tinte.Count).GroupBy(p => p.Sursa))
                _tinteAleSursei[grup.Key].AddRange(grup.OrderByDescending(p => p.Suprapunere)
                    .ThenBy(p => p.Distanta).ThenBy(p => p.Tinta).ThenBy(p => p.Sursa)
                    .Select(p => p.Tinta));
            // Completeaza stops at the first non-real pair when asked for real pairs only, so
            // every real pair must sort ahead of every non-real one. The tie on source index keeps
            // the order deterministic.
            foreach (var c in _candidati)
                c.Sort((f, g) =>
                {
                    bool df = EsteReala(f), dg = EsteReala(g);
                    // perechile reale întâi, după suprapunere; celelalte după distanță
                    if (df != dg)
                        return df ? -1 : 1;
                    int cmp = df ? g.Suprapunere.CompareTo(f.Suprapunere) : f.Distanta.CompareTo(g.Distanta);
                    return cmp != 0 ? cmp : f.Sursa.CompareTo(g.Sursa);
                });
        }

        // ---------------- utilitare ----------------

        // o suprapunere e reală dacă atinge pragul din cererea parcelei
        private bool EsteReala(Pereche p) => p.Suprapunere >= _optiuni.PragSuprapunereReala * _tinte[p.Tinta].Cerere && p.Suprapunere > Eps;

        /// <summary>
        /// The `&gt; Eps` test matters when the demand is zero. The threshold is then 0, and
        /// without this test a zero overlap would still count as real.
        /// </summary>
        private bool EsteReala(int tinta, int sursa) => _suprapunere[tinta].TryGetValue(sursa, out var sup) && sup > Eps && sup >= _optiuni.PragSuprapunereReala * _tinte[tinta].Cerere;

        // o sursă poate fi retrasă dacă mai servește și alte parcele sau nu trebuie păstrată
        private bool PoateFiRetrasa(int sursa) => _serveste[sursa].Count > 1 || !TrebuiePastrata(sursa);

        // sursele obligatorii sau cu dovadă reală trebuie să ajungă undeva
        private bool TrebuiePastrata(int sursa) => _obligatorie[sursa] || _ceaMaiBunaDovada[sursa] > Eps;

        private int LimitaSurse(int tinta) => _largita[tinta] ? _optiuni.MaximSurseLaNevoie : _optiuni.MaximSurse;

        private double Alocat(int tinta) => _alocat[tinta].Values.Sum();
        private double Deficit(int tinta) => Math.Max(0, _tinte[tinta].Cerere - Alocat(tinta));

        private double Disponibil(int sursa, bool cuRezerva) => _ramas[sursa] + (cuRezerva ? _rezerva[sursa] : 0);

        // se ține minte cât s-a luat din rezerva sursei ca să se poată înapoia
        private void Aloca(int tinta, int sursa, double cantitate, bool cuRezerva)
        {
            if (cantitate <= Eps) return;
            double luat = Math.Min(cantitate, _ramas[sursa]);
            double dinRezerva = cuRezerva ? Math.Min(cantitate - luat, _rezerva[sursa]) : 0;
            double total = luat + dinRezerva;
            if (total <= Eps) return;
            _ramas[sursa] -= luat; _rezerva[sursa] -= dinRezerva;
            _alocat[tinta][sursa] = _alocat[tinta].TryGetValue(sursa, out var existent) ? existent + total : total;
            _serveste[sursa].Add(tinta);
            if (dinRezerva > Eps)
                _dinRezerva[tinta][sursa] = _dinRezerva[tinta].TryGetValue(sursa, out var d) ? d + dinRezerva : dinRezerva;
        }
        // se înapoiază întâi rezerva, apoi bugetul
        private void Elibereaza(int tinta, int sursa, double cantitate)
        {
            if (!_alocat[tinta].TryGetValue(sursa, out var existent)) return;
            double redus = Math.Min(cantitate, existent);
            double suprafataRamasa = existent - redus;
            double inRezerva = _dinRezerva[tinta].TryGetValue(sursa, out var d) ? d : 0;
            double inapoi = Math.Min(redus, inRezerva);
            _rezerva[sursa] += inapoi; _ramas[sursa] += redus - inapoi;
            double inRezervaRamasa = inRezerva - inapoi;
            if (inRezervaRamasa <= Eps) _dinRezerva[tinta].Remove(sursa);
            else _dinRezerva[tinta][sursa] = inRezervaRamasa;
            if (suprafataRamasa <= Eps) { _alocat[tinta].Remove(sursa); _serveste[sursa].Remove(tinta); _dinRezerva[tinta].Remove(sursa); }
            else _alocat[tinta][sursa] = suprafataRamasa;
        }

        // ---------------- pasul 1 — nevoia ----------------
        public void PasulNevoie()
        {
            foreach (var t in OrdineNevoie())
            {
                AlocaProportional(t, false);
                Completeaza(t, true, false); // doar perechile reale, fără rezervă
            }
        }

        /// <summary>
        /// Here `stricta` means the reserve may be used, and the overlap cap applies only when it
        /// is false. Example: a deficit of 10 with real overlaps of 6 and 4 asks 6 and 4. Each
        /// amount is then capped by what the source has, by the deficit still open and, without
        /// reserve, by the overlap not yet used.
        /// </summary>
        private void AlocaProportional(int tinta, bool stricta)
        {
            double cerere = Deficit(tinta);
            if (cerere <= Eps) return;
            // Only the first real candidates up to the source limit share the deficit. Candidates
            // past the limit get nothing in this step.
            var cand = _candidati[tinta].Where(EsteReala).Take(LimitaSurse(tinta)).ToList();
            if (cand.Count == 0) return;
            // deficitul se împarte proporțional cu suprapunerea
            double suma = cand.Sum(c => c.Suprapunere);
            if (suma <= Eps) return;
            foreach (var p in cand)
            {
                if (!PoatePrimi(tinta, p.Sursa)) continue;
                double dorit = cerere * p.Suprapunere / suma;
                dorit = Math.Min(dorit, Disponibil(p.Sursa, stricta));
                // The deficit is read again on every pass because earlier sources in the loop have
                // already reduced it.
                dorit = Math.Min(dorit, Deficit(tinta));
                dorit = Math.Min(dorit, PlafonSuprapunere(tinta, p, !stricta));
                Aloca(tinta, p.Sursa, dorit, stricta);
            }
        }

        // fără rezervă, o pereche nu dă mai mult decât suprapunerea ei
        private double PlafonSuprapunere(int tinta, Pereche p, bool stricta)
        {
            if (!stricta || p.Suprapunere <= Eps) return double.MaxValue;
            _alocat[tinta].TryGetValue(p.Sursa, out var dejaAsezat);
            return Math.Max(0, p.Suprapunere - dejaAsezat);
        }
        // o sursă intră la o parcelă dacă e deja acolo sau dacă mai e loc sub limită
        private bool PoatePrimi(int tinta, int sursa) => _alocat[tinta].ContainsKey(sursa) || _alocat[tinta].Count < LimitaSurse(tinta);

        // parcelele cu cea mai mică ofertă reală raportată la cerere întâi
        private IEnumerable<int> OrdineNevoie()
        {
            var aleg = new int[_surse.Count];
            for (int t = 0; t < _tinte.Count; t++)
                foreach (var p in _candidati[t]) if (EsteReala(p)) aleg[p.Sursa]++;

            var presiune = new double[_tinte.Count];
            for (int t = 0; t < _tinte.Count; t++)
            {
                if (_tinte[t].Cerere <= Eps) { presiune[t] = double.MaxValue; continue; }
                double s = 0;
                foreach (var p in _candidati[t]) if (EsteReala(p)) s += _ramas[p.Sursa] / Math.Max(1, aleg[p.Sursa]);
                presiune[t] = s / _tinte[t].Cerere;
            }
            return Enumerable.Range(0, _tinte.Count).OrderBy(t => presiune[t])
                .ThenByDescending(t => _tinte[t].Cerere).ThenBy(t => t).ToList();
        }

        // ---------------- pasul 2 — rezerva ----------------
        // completează deficitul din candidați în ordine; cu doarReale se oprește la prima pereche nereală
        private void Completeaza(int tinta, bool doarReale, bool cuRezerva)
        {
            // Amounts use the deficit tracked locally and the order of the candidate list, so the
            // best real overlaps are used first.
            double deficit = Deficit(tinta);
            if (deficit <= Eps) return;
            foreach (var p in _candidati[tinta])
            {
                if (deficit <= Eps) return;
                if (doarReale && !EsteReala(p)) return; // perechile reale sunt primele în listă
                if (!PoatePrimi(tinta, p.Sursa)) continue;
                double luat = Math.Min(deficit, Disponibil(p.Sursa, cuRezerva));
                luat = Math.Min(luat, PlafonSuprapunere(tinta, p, !cuRezerva));
                if (luat <= Eps) continue;
                Aloca(tinta, p.Sursa, luat, cuRezerva);
                deficit -= luat;
            }
        }

        public void PasulRezerva()
        {
            foreach (var t in OrdineDeficit())
            {
                AlocaProportional(t, true);
                Completeaza(t, true, true);
            }
            // apoi toate perechile, în aceeași ordine
            foreach (var t in OrdineDeficit())
                Completeaza(t, false, true);
        }

        /// <summary>
        /// The order is recomputed for each pass because the previous pass changed the deficits.
        /// </summary>
        private List<int> OrdineDeficit() => Enumerable.Range(0, _tinte.Count).OrderByDescending(Deficit).ThenBy(t => t).ToList();

        // ---------------- pasul 3 — reîncărcarea ----------------
        public void PasulReincarcare()
        {
            // parcelele cu deficitul cel mai mare întâi
            foreach (var t in Enumerable.Range(0, _tinte.Count).OrderByDescending(DeficitPentruOrdine).ThenBy(t => t))
            {
                double deco = Deficit(t);
                if (deco <= Eps) continue;
                foreach (var p in _candidati[t].ToList())
                {
                    if (deco <= Eps) break;
                    // doar sursele epuizate se eliberează prin schimb
                    if (Disponibil(p.Sursa, true) > Eps) continue;
                    if (!_alocat[t].ContainsKey(p.Sursa) && _alocat[t].Count >= LimitaSurse(t)) continue;
                    double luat = ElibereazaPrinSchimb(p.Sursa, t, deco);
                    if (luat <= Eps) continue;
                    // After the swap, the amount taken is whatever the source now has, which may
                    // be less than what was freed if other moves gave it back differently.
                    Aloca(t, p.Sursa, Math.Min(deco, Disponibil(p.Sursa, true)), true);
                    deco = Deficit(t);
                }
            }
        }

        // mută parcelele servite de sursa cerută pe alte surse ale lor, cât e nevoie
        private double ElibereazaPrinSchimb(int sursaLibera, int tintaDeficitara, double deNevoie)
        {
            double scos = 0;
            foreach (var d in _serveste[sursaLibera].ToList())
            {
                if (scos >= deNevoie - Eps) break;
                if (d == tintaDeficitara) continue;
                if (!_alocat[d].TryGetValue(sursaLibera, out var cat)) continue;
                foreach (var alt in _candidati[d])
                {
                    if (scos >= deNevoie - Eps) break;
                    if (alt.Sursa == sursaLibera) continue;
                    if (Disponibil(alt.Sursa, true) <= Eps) continue;
                    if (!_alocat[d].ContainsKey(alt.Sursa) && _alocat[d].Count >= LimitaSurse(d)) continue;
                    var muta = Math.Min(Math.Min(deNevoie - scos, cat), Disponibil(alt.Sursa, true));
                    if (muta <= Eps) continue;
                    Elibereaza(d, sursaLibera, muta);
                    Aloca(d, alt.Sursa, muta, true);
                    cat -= muta; scos += muta;
                    _rezultat.Schimburi++;
                    if (cat <= Eps) break;
                }
            }
            return scos;
        }

        // ---------------- pasul 4 — sursele orfane ----------------
        public void PasulOrfane()
        {
            // fiecare sursă orfană se atașează primei parcele care o poate primi
            foreach (var s in Enumerable.Range(0, _surse.Count).Where(EsteOrfana).OrderByDescending(Dovada).ThenBy(s => s).ToList()) // mai puternice întâi
                foreach (var t in _tinteAleSursei[s])
                    if (AtaseazaOrfana(s, t)) break;
        }

        private bool AtaseazaOrfana(int sursa, int tinta)
        {
            // The amount attached is the listing threshold share of the demand, but at least
            // 10·Eps so a zero demand or threshold still gives a positive amount. It is capped by
            // what the source has.
            double suprafata = Math.Min(Math.Max(_optiuni.PragListare * _tinte[tinta].Cerere, Eps * 10), Disponibil(sursa, true));
            if (suprafata <= Eps) return false;
            // When the parcel is already nearly full, space is made first so the orphan fits
            // without going over the demand.
            double rezistent = suprafata - Deficit(tinta);
            if (rezistent > Eps)
                FaLoc(tinta, sursa, rezistent);
            // If there is still no deficit after making space, the source is not attached and the
            // next parcel is tried.
            if (Deficit(tinta) <= Eps) return false;
            if (!_alocat[tinta].ContainsKey(sursa) && _alocat[tinta].Count >= LimitaSurse(tinta))
            {
                // Going over the limit first widens the parcel once. A parcel that is already
                // widened must drop a source before taking one more.
                if (!_largita[tinta]) { _largita[tinta] = true; _rezultat.TinteLargite++; }
                else if (!CedeazaUna(tinta)) return false;
            }
            double deAlocat = Math.Min(suprafata, Math.Min(Disponibil(sursa, true), Deficit(tinta)));
            if (deAlocat <= Eps) return false;
            Aloca(tinta, sursa, deAlocat, true);
            return true;
        }

        // parcela renunță la cea mai mică sursă nereală care poate fi retrasă
        private bool CedeazaUna(int tinta)
        {
            var deCedat = _alocat[tinta].Where(f => !EsteReala(tinta, f.Key) && PoateFiRetrasa(f.Key))
                .OrderBy(f => f.Value).ThenBy(f => f.Key).ToList();
            if (deCedat.Count == 0) return false;
            Elibereaza(tinta, deCedat[0].Key, deCedat[0].Value);
            return true;
        }

        // eliberează suprafață la parcelă din celelalte surse, cele mai mici întâi
        private void FaLoc(int tinta, int pentruSursa, double suprafata)
        {
            double prag = _optiuni.PragListare * _tinte[tinta].Cerere;
            var list = _alocat[tinta].Where(f => f.Key != pentruSursa).OrderBy(f => f.Value).ThenBy(f => f.Key).ToList();
            double scos = 0;
            foreach (var (s, cat) in list.Select(f => (f.Key, f.Value)))
            {
                if (scos >= suprafata - Eps) break;
                // sursele reale sau care nu pot fi retrase își păstrează pragul
                double pot = EsteReala(tinta, s) || !PoateFiRetrasa(s) ? Math.Max(0, cat - prag) : cat;
                double mută = Math.Min(suprafata - scos, pot);
                if (mută <= Eps) continue;
                Elibereaza(tinta, s, mută);
                scos += mută;
            }
        }

        // ---------------- pasul 5 — comasările ----------------
        public void PasulComasare()
        {
            for (int t = 0; t < _tinte.Count; t++)
            {
                double prag = _optiuni.PragListare * _tinte[t].Cerere;
                EliminaSubPrag(t, prag);   // contribuții subțiri
                Reumple(t);
                Comaseaza(t, prag);        // sursa cea mai mică
                Reumple(t);
            }
        }

        private void EliminaSubPrag(int tinta, double prag)
        {
            // The list is copied because Elibereaza removes entries from the dictionary during the
            // loop. Sources that must be kept stay even when they are below the threshold.
            foreach (var (sursa, cat) in _alocat[tinta].Select(f => (f.Key, f.Value)).ToList())
                if (cat < prag && PoateFiRetrasa(sursa))
                {
                    Elibereaza(tinta, sursa, cat);
                    _rezultat.ContributiiSubPrag++;
                }
        }

        /// <summary>
        /// Only sources already at the parcel are used to refill, so the number of sources never
        /// grows here.
        /// </summary>
        private void Reumple(int tinta)
        {
            double deficit = Deficit(tinta);
            if (deficit <= Eps) return;
            foreach (var s in _alocat[tinta].OrderByDescending(f => f.Value).ThenBy(f => f.Key).ThenBy(f => f.Key).Select(f => f.Key).ToList())
            {
                if (deficit <= Eps) break;
                double luat = Math.Min(deficit, Disponibil(s, true));
                if (luat <= Eps) continue;
                Aloca(tinta, s, luat, true);
                deficit -= luat;
            }
        }

        /// <summary>
        /// Each round removes the smallest real, retractable source, but only if the others
        /// together are at least as large. The number of rounds is bounded by the widened limit
        /// plus one.
        /// </summary>
        private void Comaseaza(int tinta, double prag)
        {
            for (int sub = 0; sub < _optiuni.MaximSurseLaNevoie + 1; sub++)
            {
                if (_alocat[tinta].Count <= 1) return;
                var cel = _alocat[tinta].Where(f => EsteReala(tinta, f.Key) && PoateFiRetrasa(f.Key)).OrderBy(f => f.Value).ThenBy(f => f.Key).ToList();
                if (cel.Count == 0) return;
                var celMaiMic = cel[0];
                if (_alocat[tinta].Where(f => f.Key != celMaiMic.Key).Sum(f => f.Value) < celMaiMic.Value - Eps) return;
                Elibereaza(tinta, celMaiMic.Key, celMaiMic.Value);
                Reumple(tinta);
                _rezultat.ContributiiComasate++;
                // If the rest cannot cover the demand again, the source is put back as far as it
                // still has space, the count is undone and merging stops for this parcel.
                if (Deficit(tinta) > Eps)
                {
                    // nu s-a putut acoperi, se pune la loc
                    double inapoi = Math.Min(Math.Min(celMaiMic.Value, Deficit(tinta)), Disponibil(celMaiMic.Key, true));
                    Aloca(tinta, celMaiMic.Key, inapoi, true);
                    _rezultat.ContributiiComasate--;
                    return;
                }
                // Merging stops once every remaining contribution reaches the threshold.
                if (_alocat[tinta].Count > 0 && _alocat[tinta].Values.Min() >= prag) return;
            }
        }

        // ---------------- rezultat ----------------
        public Rezultat Construieste()
        {
            for (int t = 0; t < _tinte.Count; t++)
            {
                var r = new RezultatTinta { Tinta = t, Cerere = _tinte[t].Cerere };
                foreach (var kv in _alocat[t].OrderByDescending(f => f.Value).ThenBy(f => f.Key))
                    r.Contributii.Add(new Contributie { Sursa = kv.Key, Cantitate = kv.Value });
                _rezultat.Tinte.Add(r);
            }
            for (int s = 0; s < _surse.Count; s++)
                if (_serveste[s].Count == 0 && TrebuiePastrata(s)) _rezultat.SurseOrfane.Add(s);
            // The total reserve is taken from the input, clamped at zero. What was used comes only
            // from the amounts still recorded at the end, so reserve given back is not counted.
            _rezultat.RezervaTotala = _surse.Sum(s => Math.Max(0, s.Rezerva));
            _rezultat.RezervaFolosita = _dinRezerva.Sum(r => r.Values.Sum());
            return _rezultat;
        }

        private double DeficitPentruOrdine(int tinta) => Deficit(tinta);

        private bool EsteOrfana(int sursa) => _serveste[sursa].Count == 0 && TrebuiePastrata(sursa);

        private double Dovada(int sursa) => _ceaMaiBunaDovada[sursa];
    }
}
