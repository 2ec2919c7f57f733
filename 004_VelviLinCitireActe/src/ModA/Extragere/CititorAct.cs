using VelviLin.CitireActe.Documente;
using VelviLin.CitireActe.ModA.Adrese;
using VelviLin.CitireActe.Componente;
using VelviLin.CitireActe.Contracte;
using VelviLin.CitireActe.ModA.Clasificare;
using VelviLin.CitireActe.ModA.Detectie;
using VelviLin.CitireActe.ModA.Recunoastere;
using VelviLin.CitireActe.ModA.Tipuri;
using GD = VelviLin.CitireActe.Documente.Geometrie;

namespace VelviLin.CitireActe.ModA.Extragere;

/// <summary>
/// Cititorul Modului A: imaginea → ActCitit (clasificare → detecție → decupare →
/// recunoaștere → atribuire). Datele vin prin parametri.
/// </summary>
public sealed class CititorAct
{
    public const double ProbabilitateMinimaCandidat = 0.05;
    public const int CandidatiMaximi = 3;
    public const double ProbabilitateMinimaOrientare = 0.2;

    private readonly ClasificatorOnnx _clasificator;
    private readonly DetectorRanduriOnnx _detector;
    private readonly RecunoastereCtc _recunoastere;
    private readonly CatalogTipuriActe _catalog;
    private readonly ICatalogUat? _nomenclator;
    private readonly AtribuitorCampuri _atribuitor;

    public CititorAct(ClasificatorOnnx clasificator, DetectorRanduriOnnx detector,
        RecunoastereCtc recunoastere, CatalogTipuriActe catalog, ICatalogUat? nomenclator = null)
    {
        _clasificator = clasificator;
        _detector = detector;
        _recunoastere = recunoastere;
        _catalog = catalog;
        _nomenclator = nomenclator;
        _atribuitor = new AtribuitorCampuri();
    }

    /// <param name="azi">Pentru validarea stării civile (perimării); null → fără data curentă.</param>
    /// <param name="detalii">Datele intermediare (imaginea îndreptată, rândurile citite), ca ActCitit.Detalii; nimic altfel.</param>
    /// <param name="precizie">Precizie augmentată (câmpurile critice nesigure se recitesc cu margini și
    /// rotiri diferite); null = pipeline-ul economic, nemodificat. Vezi OptiuniPrecizie.</param>
    public async Task<ActCitit> CitesteAsync(Raster act, DateOnly? azi = null, CancellationToken ct = default,
        bool detalii = false, OptiuniPrecizie? precizie = null)
    {
        var timpi = new Dictionary<string, double>();
        var ceas = System.Diagnostics.Stopwatch.StartNew();
        var prima = _clasificator.Clasifica(act);
        timpi["clasificare"] = ceas.Elapsed.TotalMilliseconds;
        var rezultat = await CitesteOrientatAsync(act, prima.Rezultat.OrientareGrade, prima, azi, detalii, timpi, ct, precizie);

        // Rețeaua hotărăște orientarea din ce-i deasupra decupajului, nu din text; la un act
        // slab ratează. Retry pe următoarea probabilitate (0/90/180/270) cu orientare bătută:
        // câștigă citirea cu mai multe ancore confirmate.
        if (rezultat.Atribuire is not { AncoreConfirmate: >= CandidatiMaximi })
        {
            var po = prima.Rezultat.ProbabilitatiOrientare;
            if (po is { Count: 4 })
            {
                // Index i stands for i*90 degrees. This picks the most probable orientation other
                // than the one already tried. With probabilities [0.1, 0.6, 0.25, 0.05] and a
                // first guess of 90, it picks index 2 (180°).
                var altaOrientare = Enumerable.Range(0, 4).Where(i => i * 90 != prima.Rezultat.OrientareGrade)
                    .MaxBy(i => po[i]);
                if (po[altaOrientare] >= ProbabilitateMinimaOrientare)
                {
                    var alt = await CitesteOrientatAsync(act, altaOrientare * 90, default, azi, detalii, timpi, ct, precizie);
                    // The comparison is strict, so on a tie the first reading is kept. After the
                    // swap, `alt` always holds the losing reading.
                    if ((alt.Atribuire?.AncoreConfirmate ?? 0) > (rezultat.Atribuire?.AncoreConfirmate ?? 0))
                        (rezultat, alt) = (alt, rezultat);
                    // Only the loser's straightened copy is released. The winner's `Detalii.Drept`
                    // goes back to the caller, who owns it.
                    alt.Detalii?.Drept.Dispose();
                }
            }
        }
        return rezultat;
    }

    private async Task<ActCitit> CitesteOrientatAsync(Raster act, int orientare,
        (RezultatClasificare Rezultat, string Clasa, double P, IReadOnlyList<Probabilitate> Clase)? clasificare,
        DateOnly? azi, bool detalii, Dictionary<string, double> timpi, CancellationToken ct,
        OptiuniPrecizie? precizie = null)
    {
        var ceas = System.Diagnostics.Stopwatch.StartNew();
        void Masoara(string nume)
        {
            // Times are added to the existing value, so a retry at another orientation adds to the
            // same keys.
            timpi[nume] = timpi.GetValueOrDefault(nume) + ceas.Elapsed.TotalMilliseconds;
            ceas.Restart();
        }

        // Undo the detected orientation by rotating the remaining angle, so 90 becomes a 270°
        // turn. At 0 the image is cloned so that `using` disposes only this method's own raster
        // and never the caller's `act`.
        using var drept = orientare == 0 ? act.Cloneaza() : GD.Roteste(act, 360 - orientare);
        // The first classification is reused only at orientation 0 when one was passed in. The
        // retry passes `default`, so a rotated image is always classified again on its own
        // straightened pixels.
        var (_, clasa, pClasa, clase) = orientare == 0 && clasificare is { } cunoscuta ? cunoscuta : _clasificator.Clasifica(drept);
        Masoara("clasificare");
        if (clasa == "altceva" || !_catalog.AreClasa(clasa))
            return CaAltceva(drept, pClasa, orientare, detalii, timpi);

        var randuri = _detector.Detecteaza(drept, out var harta);
        Masoara("detectie");
        var citite = await CitesteRanduriAsync(drept, randuri, ct);
        Masoara("recunoastere");

        // Keeps at most 3 labels with probability at least 0.05, excluding "altceva". If none
        // pass, the top class alone is used, so there is always at least one candidate.
        var candidati = clase.Where(c => c.Eticheta != "altceva" && c.P >= ProbabilitateMinimaCandidat)
            .Take(CandidatiMaximi).ToList();
        if (candidati.Count == 0)
            candidati = [new Probabilitate(clasa, pClasa)];

        // O ghicire greșită nu trebuie să aleagă un tip vecin: se pun toți candidații pe
        // planșă și câștigă cel pe care se aliniază platforma, ancore și coordonatele.
        var incercari = new List<(Probabilitate C, DefinitieTipAct Tip, VariantaTipAct V, RezultatAtribuire R)>();
        foreach (var c in candidati)
        {
            // A label is read as "type/variant/face". Candidates whose type, variant or face is
            // absent from the catalog are skipped.
            var parti = c.Eticheta.Split('/');
            if (!_catalog.Tipuri.TryGetValue(parti[0], out var tipCandidat)
                || !tipCandidat.Variante.TryGetValue(parti[1], out var variantaCandidat)
                || !variantaCandidat.Fete.ContainsKey(parti[2]))
                continue;
            incercari.Add((c, tipCandidat, variantaCandidat, _atribuitor.Atribuie(tipCandidat, variantaCandidat, parti[2],
                drept.Latime, drept.Inaltime, citite, p => harta.Fractie(p, HartaText.PragSlab))));
        }
        // If no candidate maps to the catalog, the result is the same as an unrecognised document.
        if (incercari.Count == 0)
            return CaAltceva(drept, pClasa, orientare, detalii, timpi);

        // Ranking order: most confirmed anchors first. Then placements not taken from the crop
        // come first, since false sorts before true. Then the higher class probability wins.
        var ordonate = incercari.OrderByDescending(i => i.R.AncoreConfirmate)
            .ThenBy(i => i.R.AsezareDinDecupaj)
            .ThenByDescending(i => i.C.P).ToList();
        var ales = ordonate[0];
        var (primaCls, tip, varianta, rez) = (ales.C, ales.Tip, ales.V, ales.R);
        var parti2 = primaCls.Eticheta.Split('/');
        var fata = varianta.Fete[parti2[2]];
        // Elementele unde propunerile concurente nu se ating sunt motivul câștigului:
        // numele e văzut pe alt format, nu prins pe locul adresei; fără ele se recitește în plus.
        var dif = new HashSet<int>();
        // The runner-up is compared only when it is close: within one anchor of the winner and
        // with at least 3 anchors itself. Otherwise `dif` stays empty.
        if (ordonate.Count > 1 && !rez.AsezareDinDecupaj
            && ordonate[1].R.AncoreConfirmate >= rez.AncoreConfirmate - 1
            && ordonate[1].R.AncoreConfirmate >= CandidatiMaximi)
            dif = ElementeDiferite(fata, ordonate[1].V.Fete[ordonate[1].R.Fata]);
        // This runs before `CitesteConstrans`, which rewrites only `Campuri`, so the MRZ lines
        // come from the unconstrained assignment.
        var liniiMrz = LiniiMrz(varianta, parti2[2], rez.Mrz);
        // Constrained re-reading must come before extraction, because `ExtragereValori` and
        // `ScorVizual` read the rewritten texts from `rez`.
        rez = CitesteConstrans(tip, citite, rez); // recitire constrânsă pe tiparele elementelor

        var campuri = ExtragereValori.Extrage(tip, varianta, rez, dif, liniiMrz, azi, _nomenclator,
            (camp, text) => ScorVizual(rez, citite, camp, text));
        Masoara("rest");

        // Câmpurile critice nesigure se recitesc cu margini și rotiri diferite, abia la cerere.
        if (precizie is not null)
        {
            campuri = await RecitesteAsync(drept, tip, rez, campuri, precizie, ct);
            Masoara("precizie");
        }

        DetaliiCitire? detaliiCitire = null;
        if (detalii)
        {
            var randCitit = new List<RandCitit>();
            foreach (var atribuit in rez.Campuri.Values)
                foreach (var linie in atribuit.Linii)
                    foreach (var poligon in linie.Poligoane)
                        randCitit.Add(new RandCitit(poligon, string.Join("+", atribuit.Element.Campuri),
                            linie.Text, linie.Incredere));
            randCitit.AddRange(rez.Mrz.Select(m => new RandCitit(m.Poligon, "mrz", m.Text, m.Incredere)));
            randCitit.AddRange(rez.Neatribuite.Select(r => new RandCitit(r.Poligon, null, r.Text, r.Incredere)));
            detaliiCitire = new DetaliiCitire(drept.Cloneaza(), randCitit,
                citite.Select(r => r.Poligon).ToList(), (camp, text) => ScorVizual(rez, citite, camp, text));
        }
        return new ActCitit(tip.Id, parti2[1], parti2[2], primaCls.P, orientare, campuri, liniiMrz,
            randuri.Count, timpi) { Detalii = detaliiCitire, Atribuire = rez };
    }

    /// <summary>Încrederea decodării forțate a textului dat pe ieșirile rândului ce poartă câmpul
    /// (o singură linie); null când nu se poate calcula.</summary>
    internal static double? ScorVizual(RezultatAtribuire rez, IReadOnlyList<RandDetectat> citite,
        string camp, string text)
    {
        var atribuit = rez.Campuri.Values.FirstOrDefault(a => a.Element.Campuri.Count == 1
            && a.Element.Campuri[0] == camp);
        // Scoring works only for a field that sits alone on a single line with measured pieces and
        // a decoder for every piece. Any other case yields null.
        if (atribuit is not { Linii.Count: 1 } peOLinie || peOLinie.Linii[0]?.Bucati is not { Count: > 0 } bucati
            || bucati.Any(b => citite[b.Rand].Decodor is null))
            return null;
        var decodor = citite[bucati[0].Rand].Decodor!;
        var felii = bucati.Select(b => citite[b.Rand].Decodor!.Felie(b.Start, b.Sfarsit)).ToList();
        var iesiri = DecodorRand.Uneste(felii, decodor.Blank);
        // A space or a hyphen becomes one position that accepts either character. Each letter
        // accepts its diacritic forms, both the cedilla and the comma variants, so "Ș" and "Ş"
        // score the same.
        var tipar = new TiparText(text.Trim().Select(ch => ch is ' ' or '-'
            ? new PozitieTipar(" -", true)
            : new PozitieTipar(VarianteLitera(ch), false)).ToList());
        // A text that is empty after trimming has nothing to align, so null is returned instead of
        // a score.
        if (tipar.Pozitii.Count == 0)
            return null;
        return DecodareTipar.Viterbi(iesiri, tipar, decodor.Alfabet, decodor.Blank)?.Scor;
    }

    private static string VarianteLitera(char c) => char.ToUpperInvariant(c) switch
    {
        'A' or 'Â' or 'Ă' => "AĂÂ",
        'I' or 'Î' => "IÎ",
        'S' or 'Ş' or 'Ș' => "SȘŞ",
        'T' or 'Ţ' or 'Ț' => "TȚŢ",
        var u => u.ToString(),
    };

    /// <summary>Textul rândurilor mrz: decodare pe tiparele formatului când fața și numărul de
    /// rânduri se potrivesc; altfel textul recunoscut al rândurilor.</summary>
    internal static IReadOnlyList<string>? LiniiMrz(VariantaTipAct varianta, string fata,
        IReadOnlyList<RandDetectat> randuri)
    {
        if (randuri.Count == 0)
            return null;
        var texteDetector = randuri.Select(r => r.Text).ToList();
        var mrz = varianta.Mrz;
        if (mrz is null || mrz.Fata != fata)
            return texteDetector;
        var tipare = DecodareTipar.TipareMrz(mrz);
        // Pattern decoding is used only when there is exactly one detected row per pattern row.
        if (randuri.Count != tipare.Count)
            return texteDetector; // segmentare atipică → textul detectorului
        var lungime = DecodareTipar.LungimeRandMrz(mrz.Format);
        var linii = new List<string>();
        for (var i = 0; i < tipare.Count; i++)
        {
            var decodor = randuri[i].Decodor;
            var decodare = decodor is null ? null : DecodareTipar.Viterbi(decodor.Iesiri, tipare[i],
                decodor.Alfabet, decodor.Blank);
            // A decoded line is padded with '<' to the format's line length. For example, a
            // 28-character decode on a 30-character format gains two '<'. Rows that could not be
            // decoded keep the detector's text.
            linii.Add(decodare is null ? texteDetector[i] : decodare.Value.Secventa.PadRight(lungime, '<'));
        }
        return linii;
    }

    /// <summary>Indicii elementelor de valoare din <paramref name="a"/> fără pereche în
    /// <paramref name="b"/> (aceleași câmpuri, aceeași poziție în limita a 1,5).</summary>
    internal static HashSet<int> ElementeDiferite(FataTipAct a, FataTipAct b)
    {
        var dif = new HashSet<int>();
        for (var i = 0; i < a.Elemente.Count; i++)
        {
            var e = a.Elemente[i];
            if (e.Tip == TipElement.Valoare && !b.Elemente.Any(f => f.Tip == TipElement.Valoare
                    && f.Campuri.SequenceEqual(e.Campuri)
                    && Math.Abs(f.Regiune.X - e.Regiune.X) <= 1.5 && Math.Abs(f.Regiune.Y - e.Regiune.Y) <= 1.5))
                dif.Add(i);
        }
        return dif;
    }

    // Recitire constrânsă a câmpurilor pe o singură linie: decodare pe alternativele
    // elementului, altfel pe alfabetul lui; fără niciuna, câmpul rămâne neschimbat.
    private RezultatAtribuire CitesteConstrans(DefinitieTipAct tip,
        IReadOnlyList<RandDetectat> citite, RezultatAtribuire rez)
    {
        // The dictionary is copied so that the incoming `rez` is never changed. Fields that are
        // skipped keep their original entry.
        var nou = new Dictionary<int, CampAtribuit>(rez.Campuri);
        foreach (var (idx, atribuit) in rez.Campuri)
        {
            if (atribuit.Linii.Count != 1 || atribuit.Linii[0].Bucati is not { Count: > 0 } masurate)
                continue;
            var alternative = DecodareTipar.AlternativePentruElement(atribuit.Element, tip);
            var alfabet = alternative is null ? DecodareTipar.AlfabetElement(atribuit.Element) : null;
            if (alternative is null && alfabet is null)
                continue;
            // If any piece lacks a decoder, the joined outputs would be incomplete, so the field
            // is left as is.
            if (masurate.Any(b => citite[b.Rand].Decodor is null))
                continue;
            var decodor = citite[masurate[0].Rand].Decodor!;
            var felii = masurate.Select(b => citite[b.Rand].Decodor!.Felie(b.Start, b.Sfarsit)).ToList();
            var iesiri = DecodorRand.Uneste(felii, decodor.Blank);
            var decodare = alternative is not null ? DecodareTipar.CelMaiBun(iesiri, alternative, decodor.Alfabet, decodor.Blank)
                : decodor.DecodeazaAlfabet(iesiri, alfabet!);
            if (decodare is null)
                continue; // nicio alternativă nu se potrivește: rămâne textul inițial
            nou[idx] = atribuit with
            {
                Linii = [atribuit.Linii[0] with { Text = decodare.Value.Secventa.Trim(), Incredere = decodare.Value.Scor }],
            };
        }
        return rez with { Campuri = nou };
    }

    /// <summary>Câmpurile critice nesigure se recitesc augmentat (margini și rotiri diferite).
    /// Recitirile se atașează câmpului; când vreuna nu se potrivește cu textul atribuit, câmpul
    /// primește motivul de dezacord. Valoarea extrasă rămâne neschimbată.</summary>
    private async Task<Dictionary<string, CampCitit>> RecitesteAsync(Raster drept, DefinitieTipAct tip,
        RezultatAtribuire rez, Dictionary<string, CampCitit> campuri, OptiuniPrecizie o, CancellationToken ct)
    {
        // Setări: margini strânse, margini largi și câte o rotire pentru fiecare unghi nenul cerut.
        var setari = new List<(string Nume, double MargiIn, double MargiAfara, double Rotire)>
        {
            ("margini-stranse", 0.18, 0.32, 0),
            ("margini-largi", 0.32, 0.50, 0),
        };
        // The name carries the signed angle with at most one decimal: 2.5 gives "rotire:+2.5" and
        // -1 gives "rotire:-1". A 0 is dropped because the first two settings already cover no
        // rotation.
        setari.AddRange(o.Rotiri.Where(r => r != 0).Select(r =>
            ($"rotire:{r:+0.#;-0.#}", 0.25, 0.40, r)));

        // Critice: cu valoare și fără motive, dar sub pragul de recitire; doar cele cu linii atribuite.
        var critice = campuri.Values
            .Where(c => o.Critice.Contains(c.Camp) && c.Valoare is not null && c.Motive.Count == 0
                        && c.TextBrut is not null && c.Incredere < o.PragRecitire)
            .Select(c => (Camp: c, Atribuit: rez.Campuri.Values.FirstOrDefault(a => a.Element.Campuri
                .Contains(c.Camp))))
            .Where(x => x.Atribuit is { Linii.Count: > 0 }).ToList();
        if (critice.Count == 0)
            return campuri;

        // Toate decupajele (element × setare × linie × poligon) → UN singur apel de recunoaștere.
        // Apoi re-grupăm rezultatele pe (element, setare).
        var decupaje = new List<(int Elem, int Setare, int AncoraIdx, Raster Img)>();
        // The `finally` disposes every crop added so far, even if cropping, recognition or
        // cancellation throws partway through.
        try
        {
            for (var i = 0; i < critice.Count; i++)
                for (var s = 0; s < setari.Count; s++)
                    for (var a = 0; a < critice[i].Atribuit!.Linii.Count; a++)
                        foreach (var poligon in critice[i].Atribuit!.Linii[a].Poligoane)
                            decupaje.Add((i, s, a,
                                DecupeazaRand(drept, poligon, setari[s].MargiIn, setari[s].MargiAfara, setari[s].Rotire).Item1));
            // Results come back in the order of `decupaje`, so index k links each hypothesis to
            // its element, setting and line.
            var ipoteze = (await _recunoastere.RecunoasteAsync(decupaje.Select(d => d.Img).ToList(),
                new OptiuniRecunoastere(Alternative: 5), ct)).ToArray();
            for (var k = 0; k < decupaje.Count; k++)
            {
                var element = critice[decupaje[k].Elem].Atribuit!.Element;
                var decodor = ipoteze[k].Decodor;
                if (decodor is null)
                    continue;
                var iesiri = decodor.Felie(0, ipoteze[k].Text.Length); // un decupaj e o linie întreagă
                var alternative = DecodareTipar.AlternativePentruElement(element, tip);
                // If no alternative fits, the code falls through to decoding on the element's
                // alphabet. If there is no alphabet either, the recogniser's own text stays.
                if (alternative is not null) // alternative: cea mai bună decodare dintre ele
                {
                    var decodare = DecodareTipar.CelMaiBun(iesiri, alternative, decodor.Alfabet, decodor.Blank);
                    if (decodare is not null)
                    {
                        ipoteze[k] = ipoteze[k] with { Text = decodare.Value.Secventa, Incredere = decodare.Value.Scor };
                        continue;
                    }
                }
                if (DecodareTipar.AlfabetElement(element) is { } alfElement)
                {
                    var brut = decodor.DecodeazaAlfabet(iesiri, alfElement);
                    ipoteze[k] = ipoteze[k] with { Text = brut.Text, Incredere = brut.Incredere };
                }
            }

            var campuri2 = new Dictionary<string, CampCitit>(campuri);
            for (var i = 0; i < critice.Count; i++)
            {
                var (cc, atribuit) = critice[i];
                // Lines of an address element are joined with a newline; any other element uses a
                // space.
                var separator = atribuit!.Element.Adresa is not null ? "\n" : " ";
                // Per setare: textele liniilor, în ordinea lor (poligoanele aceleiași linii unite cu spațiu).
                var perSetare = new List<(string Setare, string TextSetare, double MinInSetare)>();
                for (var s = 0; s < setari.Count; s++)
                {
                    var doarSetare = decupaje.Select((d, idx) => (D: d, Idx: idx))
                        .Where(x => x.D.Elem == i && x.D.Setare == s).ToList();
                    var textSetare = string.Join(separator, doarSetare.GroupBy(x => x.D.AncoraIdx)
                        .OrderBy(g => g.Key).Select(g => string.Join(" ", g.Select(x => ipoteze[x.Idx].Text.Trim()))));
                    // Min (nu media) pe decupaje: încrederea setării e cea a celei mai slabe citiri.
                    perSetare.Add((setari[s].Nume, textSetare,
                        doarSetare.Count == 0 ? 0 : doarSetare.Min(x => ipoteze[x.Idx].Incredere)));
                }
                // Agreement needs every setting to match the assigned text once whitespace is
                // removed. A single mismatch adds "DEZACORD_MOTOARE" without changing `Valoare`.
                var acord = perSetare.All(r => FaraSpatii(r.TextSetare) == FaraSpatii(atribuit.Text));
                campuri2[cc.Camp] = cc with
                {
                    Recitiri = perSetare,
                    AcordMotoare = acord,
                    Motive = acord ? cc.Motive : [.. cc.Motive, "DEZACORD_MOTOARE"],
                };
            }
            return campuri2;
        }
        finally
        {
            foreach (var d in decupaje)
                d.Img.Dispose();
        }
    }

    /// <summary>Recunoaște textul unei singure regiuni date prin poligon (decupaj cu marginile
    /// implicite) și returnează (text, incredere).</summary>
    internal async Task<(string Text, double Incredere)> CitesteRandAsync(Raster act,
        IReadOnlyList<Punct> poligon, CancellationToken ct = default)
    {
        var (rand, _) = DecupeazaRand(act, poligon, 0.25, 0.40);
        using (rand)
        {
            var ipoteza = (await _recunoastere.RecunoasteAsync([rand],
                new OptiuniRecunoastere(Alternative: 5), ct))[0];
            return (ipoteza.Text, ipoteza.Incredere);
        }
    }

    private async Task<IReadOnlyList<RandDetectat>> CitesteRanduriAsync(Raster act,
        IReadOnlyList<RegiuneDetectata> randuri, CancellationToken ct)
    {
        var decupaje = randuri.Select(r => DecupeazaRand(act, r.Poligon)).ToList();
        try
        {
            var ipoteze = await _recunoastere.RecunoasteAsync(decupaje.Select(d => d.Item1).ToList(),
                new OptiuniRecunoastere(Alternative: 5), ct);
            var iesire = new List<RandDetectat>(randuri.Count);
            for (var i = 0; i < randuri.Count; i++)
            {
                var (raster, patrat) = decupaje[i];
                var ipoteza = ipoteze[i];
                var pozitii = ipoteza.PozitiiCaractere;
                // capetele: mijloacele laturilor stânga/dreapta ale patrulaterului decupat; între ele,
                // pozițiile caracterelor, raportate la lățimea decupajului
                var latime = raster.Latime;
                // Corners are taken in the order top-left, top-right, bottom-right, bottom-left. A
                // character at x in the crop maps linearly between the two side midpoints. For
                // example, x=50 with a width of 200 lands a quarter of the way from left to right.
                var stanga = new Punct((patrat[0].X + patrat[3].X) / 2, (patrat[0].Y + patrat[3].Y) / 2);
                var dreapta = new Punct((patrat[1].X + patrat[2].X) / 2, (patrat[1].Y + patrat[2].Y) / 2);
                // Positions are kept only when there is exactly one per recognised character;
                // otherwise they are null.
                List<Punct>? caractere = pozitii is not null && pozitii.Count == ipoteza.Text.Length
                    ? pozitii.Select(x => new Punct(
                        stanga.X + (dreapta.X - stanga.X) * x / latime,
                        stanga.Y + (dreapta.Y - stanga.Y) * x / latime)).ToList()
                    : null;
                iesire.Add(new RandDetectat(randuri[i].Poligon, ipoteza.Text, ipoteza.Incredere,
                    ipoteza.IncrederePeCaracter, caractere, ipoteza.Decodor));
            }
            return iesire;
        }
        finally
        {
            foreach (var (raster, _) in decupaje)
                raster.Dispose();
        }
    }

    /// <summary>Ca <see cref="CitesteTextAsync"/> pe o pagină deja rasterizată, în toate orientările;
    /// <paramref name="ajunge"/> spune dacă textele citite până acum sunt suficiente.</summary>
    internal Task<IReadOnlyList<string>> CitesteTextPaginaAsync(Raster pagina, double pxPeMmPagina,
        IReadOnlyList<double> scariPxPeMm, Func<IReadOnlyList<string>, bool>? ajunge, CancellationToken ct)
        => CitesteTextAsync(_detector, _recunoastere, pagina, pxPeMmPagina, scariPxPeMm, true, ajunge, ct);

    /// <summary>Citire într-o singură trecere cu detecție pe mai multe scări și, la cerere, pe orientările
    /// 0° și 90° (fiecare decupaj se citește și întors cu 180°). Rândurile suprapuse peste unele deja
    /// reținute nu se mai adaugă.</summary>
    internal static async Task<IReadOnlyList<string>> CitesteTextAsync(
        DetectorRanduriOnnx detector, IRecunoastereText recunoastere, Raster pagina,
        double pxPeMmPagina, IReadOnlyList<double> scariPxPeMm, bool toateOrientarile,
        Func<IReadOnlyList<string>, bool>? ajunge, CancellationToken ct)
    {
        var texte = new List<string>();
        // The scale is capped at 1, so the page is never upsampled. At 12 px/mm, a request for 8
        // gives 0.667, while both 12 and 16 give 1 and `Distinct` merges them.
        var scari = scariPxPeMm.Select(p => Math.Min(1.0, p / pxPeMmPagina)).Distinct().ToList();
        foreach (var rotire in toateOrientarile ? new[] { 0, 90 } : new[] { 0 })
        using (var imagine = rotire == 0 ? pagina.Cloneaza() : GD.Roteste(pagina, rotire))
        {
            var randuri = new List<IReadOnlyList<Punct>>();
            foreach (var px in scari)
            {
                // Size is rounded up to a multiple of 32, with a minimum of 32. A width of 1000 at
                // 0.5 gives 500, which becomes 512.
                var lat = Math.Max(32, (int)Math.Ceiling(imagine.Latime * px / 32.0) * 32);
                var inalt = Math.Max(32, (int)Math.Ceiling(imagine.Inaltime * px / 32.0) * 32);
                foreach (var r in detector.Detecteaza(imagine, out _, lat, inalt, true))
                    if (Dist(r.Poligon[0], r.Poligon[1]) >= 3 * Dist(r.Poligon[0], r.Poligon[3])
                        && !randuri.Any(q => Suprapuse(q, r.Poligon)))
                        randuri.Add(r.Poligon);
            }
            // Recognition runs in batches of 64. `ajunge` is checked after each batch so reading
            // can stop early.
            for (var i = 0; i < randuri.Count; i += 64)
            {
                var decupaje = randuri.Skip(i).Take(64)
                    .Select(q => DecupeazaRand(imagine, q).Item1).ToList();
                var intoarse = toateOrientarile
                    ? decupaje.Select(d => GD.Roteste(d, 180)).ToList() : [];
                try
                {
                    // The crops turned by 180° are recognised in a second call, and both sets of
                    // texts are added. Upside-down lines therefore still yield a readable version.
                    foreach (var lista in toateOrientarile ? new[] { decupaje, intoarse } : new[] { decupaje })
                    {
                        var ipoteze = await recunoastere.RecunoasteAsync(lista,
                            new OptiuniRecunoastere(Alternative: 5), ct);
                        texte.AddRange(ipoteze.Select(t => t.Text));
                    }
                }
                finally
                {
                    foreach (var d in decupaje.Concat(intoarse))
                        d.Dispose();
                }
                if (ajunge?.Invoke(texte) == true)
                    return texte;
            }
        }
        return texte;
    }

    /// <summary>
    /// The result has no fields, no MRZ and zero rows. The straightened image is cloned because the
    /// caller disposes `drept`.
    /// </summary>
    private static ActCitit CaAltceva(Raster drept, double pClasa, int orientare, bool detalii,
        Dictionary<string, double> timpi) => new("altceva", null, null, pClasa, orientare,
        new Dictionary<string, CampCitit>(), null, 0, timpi)
    {
        Detalii = detalii ? new DetaliiCitire(drept.Cloneaza(), [], null, null) : null,
    };

    internal (string Clasa, double P) Clasifica(Raster act)
    {
        var (_, clasa, p, _) = _clasificator.Clasifica(act);
        return (clasa, p);
    }

    /// <summary>Două poligoane se consideră suprapuse când intersecția dreptunghiurilor lor
    /// încadratoare acoperă peste 60% din aria celui mai mic.</summary>
    private static bool Suprapuse(IReadOnlyList<Punct> a, IReadOnlyList<Punct> b)
    {
        var (aX, bX) = (a.Min(p => p.X), a.Max(p => p.X));
        var (aY, bY) = (a.Min(p => p.Y), a.Max(p => p.Y));
        var (cX, dX) = (b.Min(p => p.X), b.Max(p => p.X));
        var (cY, dY) = (b.Min(p => p.Y), b.Max(p => p.Y));
        var wI = Math.Max(0, Math.Min(bX, dX) - Math.Max(aX, cX));
        var hI = Math.Max(0, Math.Min(bY, dY) - Math.Max(aY, cY));
        var inter = wI * hI;
        var min = Math.Min((bX - aX) * (bY - aY), (dX - cX) * (dY - cY));
        // The `min > 0` check stops degenerate boxes from dividing by zero. A 10×10 box with a
        // 48-unit overlap against a larger box gives 0.48, so the boxes do not count as
        // overlapping.
        return min > 0 && inter / min > 0.6;
    }

    /// <summary>Decupajul cu margini, rectificat din patrulater: textul rămâne drept când detectorul
    /// l-a prins înclinat. <paramref name="rotireGrade"/> rotește patrulaterul extins în jurul
    /// centrului său înainte de rectificare.</summary>
    internal static (Raster Decupaj, Punct[] Patrulater) DecupeazaRand(Raster act, IReadOnlyList<Punct> q,
        double margineV = 0.25, double margineH = 0.40, double rotireGrade = 0)
    {
        // Opposite sides are averaged to give the width and height of a possibly skewed
        // quadrilateral.
        var lat = (Dist(q[0], q[1]) + Dist(q[3], q[2])) / 2;
        var inalt = (Dist(q[0], q[3]) + Dist(q[1], q[2])) / 2;
        // Direcțiile laturii de sus și a celei din stânga, normalizate: marginile se adaugă de-a lungul lor.
        var ux = new Punct((q[1].X - q[0].X) / Math.Max(1, Dist(q[0], q[1])),
            (q[1].Y - q[0].Y) / Math.Max(1, Dist(q[0], q[1])));
        var uy = new Punct((q[3].X - q[0].X) / Math.Max(1, Dist(q[0], q[3])),
            (q[3].Y - q[0].Y) / Math.Max(1, Dist(q[0], q[3])));
        Punct M(Punct  pct, double i, double b) => new(pct.X + ux.X * i + uy.X * b, pct.Y + ux.Y * i + uy.Y * b);
        // Both margins scale with the line height. With height 20, width 100 and the defaults, v=5
        // and h=8, so the crop is 116×30.
        var v = margineV * inalt;
        var h = margineH * inalt;
        var patrat = new[] { M(q[0], -h, -v), M(q[1], h, -v), M(q[2], h, v), M(q[3], -h, v) };

        // rotire suplimentară: în jurul centrului patrulaterului, după extinderea cu margini
        if (rotireGrade != 0)
        {
            var cx = patrat.Average(p => p.X);
            var cy = patrat.Average(p => p.Y);
            var a = rotireGrade * Math.PI / 180;
            patrat = patrat.Select(p => new Punct(cx + (p.X - cx) * Math.Cos(a) - (p.Y - cy) * Math.Sin(a),
                cy + (p.X - cx) * Math.Sin(a) + (p.Y - cy) * Math.Cos(a))).ToArray();
        }
        return (GD.Rectifica(act, patrat,
            Math.Max(4, (int)Math.Round(lat + 2 * h)), Math.Max(4, (int)Math.Round(inalt + 2 * v))).Item1, patrat);
    }

    private static double Dist(Punct a, Punct b) => Math.Sqrt((a.X - b.X) * (a.X - b.X) + (a.Y - b.Y) * (a.Y - b.Y));

    internal static string FaraSpatii(string s) => new string(s.Where(ch => !char.IsWhiteSpace(ch)).ToArray());
}
