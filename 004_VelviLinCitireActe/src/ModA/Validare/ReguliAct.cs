using System.Text.RegularExpressions;
using VelviLin.CitireActe.Contracte.ModA;
using VelviLin.CitireActe.ModA.Tipuri;

namespace VelviLin.CitireActe.ModA.Validare;

/// <summary>
/// Regulile actului: formate, ordinea datelor, termenele de emitere și vârsta titularului.
/// </summary>
public static class ReguliAct
{
    public const string Format = "format";
    public const string OrdineDate = "ordine_date";
    public const string Valabilitate = "valabilitate";

    /// <summary>Expirarea minimă, în ani de la emitere, pentru o perioadă nelimitată.</summary>
    public const int AniNelimitat = 50;

    /// <summary>Dacă titularul împlinește un an în atâtea zile de la emitere, se admite și banda următoare.</summary>
    public const int ZilePragVarsta = 31;

    private static readonly Dictionary<string, Regex> _expresii = new();

    /// <summary>Actul întreg: forma tuturor câmpurilor formatabile și regulile din tabel.</summary>
    public static IReadOnlyList<VerificareRegula> Verifica(
        DefinitieTipAct tip,
        IReadOnlyDictionary<string, string> valori,
        DateOnly azi)
    {
        // Dates count only in exact yyyy-MM-dd form; a missing or malformed value becomes null, so
        // every rule that needs that date is skipped rather than failed.
        DateOnly? Data(string camp) =>
            valori.GetValueOrDefault(camp) is { } v && DateOnly.TryParseExact(v, "yyyy-MM-dd", out var d)
                ? d
                : null;

        var probleme = new List<VerificareRegula>();
        foreach (var (camp, model) in tip.Reguli?.Formate ?? new Dictionary<string, string>())
        {
            // An absent field is not judged by its format; only fields present in the values
            // produce a format result.
            if (valori.GetValueOrDefault(camp) is not { } valoare)
            {
                continue;
            }
            probleme.Add(new VerificareRegula(
                Format,
                Expresie(model).IsMatch(valoare) ? RezultatValidare.AcordatComplet : RezultatValidare.Eroare,
                [camp],
                $"forma câmpului „{camp}” pe {tip.Denumire}"));
        }

        var nastere = Data("data_nasterii");
        var emitere = Data("data_emiterii");
        var expirare = Data("data_expirarii");

        // The date-order result is emitted only when at least one of the three dates parses; with
        // none, no ordering verdict appears at all.
        if (nastere is not null || emitere is not null || expirare is not null)
        {
            var mesaje = new List<string>();
            var implicate = new HashSet<string>();
            void Problema(string mesaj, params string[] campuri)
            {
                mesaje.Add(mesaj);
                implicate.UnionWith(campuri);
            }

            if (nastere is { } n && n > azi)
            {
                Problema("data nașterii e în viitor", "data_nasterii");
            }
            if (emitere is { } e0 && e0 > azi)
            {
                Problema("data emiterii e în viitor", "data_emiterii");
            }
            if (nastere is { } n1 && emitere is { } e1 && e1 <= n1)
            {
                Problema("emiterea e înaintea nașterii", "data_nasterii", "data_emiterii");
            }
            if (emitere is { } e2 && expirare is { } x1 && x1 <= e2)
            {
                Problema("expirarea e înaintea emiterii", "data_emiterii", "data_expirarii");
            }
            // The e3 > n2 guard keeps the minimum-age check from repeating the issue-before-birth
            // message with a negative age.
            if (tip.Reguli?.Valabilitate is { } rv && nastere is { } n2 && emitere is { } e3 && e3 > n2
                && Varsta(n2, e3) < rv.VarstaMinima)
            {
                Problema($"la emitere titularul avea sub {rv.VarstaMinima} ani", "data_nasterii", "data_emiterii");
            }

            probleme.Add(new VerificareRegula(
                OrdineDate,
                mesaje.Count == 0 ? RezultatValidare.AcordatComplet : RezultatValidare.Eroare,
                mesaje.Count == 0
                    ? ["data_nasterii", "data_emiterii", "data_expirarii"]
                    : [.. implicate],
                mesaje.Count == 0 ? "datele sunt în ordine" : string.Join("; ", mesaje)));
        }

        // Validity is checked only when all three dates exist and are in order, so a misordered
        // act gets one order error instead of a second, misleading validity error.
        if (tip.Reguli?.Valabilitate is { } r && nastere is { } n3 && emitere is { } e && expirare is { } x2
            && e > n3 && x2 > e)
        {
            probleme.Add(new VerificareRegula(
                Valabilitate,
                ValabilitateCorecta(r, n3, e, x2) ? RezultatValidare.AcordatComplet : RezultatValidare.Eroare,
                ["data_emiterii", "data_expirarii"],
                $"valabilitatea după vârsta la emitere, pe {tip.Denumire}"));
        }
        return probleme;
    }

    /// <summary>Expirarea din act se potrivește, în toleranța tabelului, cu una dintre expirările permise.</summary>
    public static bool ValabilitateCorecta(RegulaValabilitate r, DateOnly nastere, DateOnly emitere, DateOnly expirare) =>
        ExpirariPosibile(r, nastere, emitere).Any(p => (p.NelimitatAtins && expirare >= emitere.AddYears(AniNelimitat))
            || (p.Data is { } d && Math.Abs(expirare.DayNumber - d.DayNumber) <= r.ToleranteZile));

    /// <summary>
    /// Toate expirările permise de tabel pentru banda de vârstă la emitere (și pentru cea următoare,
    /// dacă titularul împlinește curând un an), trunchiate la cea mai strânsă limită aplicabilă emiterii.
    /// </summary>
    public static IReadOnlyList<(DateOnly? Data, bool NelimitatAtins)> ExpirariPosibile(RegulaValabilitate r, DateOnly nastere, DateOnly emitere)
    {
        var varstaLaEmitere = Varsta(nastere, emitere);
        var banzi = new HashSet<int> { Banda(r, varstaLaEmitere) };
        // Example: born 2000-03-20, issued 2018-03-01, the holder is 17, but 31 days later is 18,
        // so the periods for both 17 and 18 are accepted.
        if (Varsta(nastere, emitere.AddDays(ZilePragVarsta)) > varstaLaEmitere)
        {
            banzi.Add(Banda(r, varstaLaEmitere + 1));
        }

        // Cea mai strânsă limită aplicabilă emiterii; fără limită nu se trunchiază nimic.
        var limita = r.Limite.Where(l => emitere >= l.EmisaDeLa).Select(l => (DateOnly?)l.ExpiraCelTarziu).Min();
        var rezultat = new List<(DateOnly? Data, bool NelimitatAtins)>();
        // Order() makes the result list deterministic, since HashSet enumeration order is not
        // guaranteed.
        foreach (var banda in banzi.Order())
        {
            if (banda < 0)
            {
                continue;
            }
            var perioada = r.Perioade[banda];
            if (perioada.Nelimitat)
            {
                // For an unlimited period the date is only the cap, possibly null; the match
                // relies on the flag, requiring at least AniNelimitat years after issue.
                rezultat.Add((limita, true));
                continue;
            }

            foreach (var an in perioada.Ani)
            {
                foreach (var data in r.Expira switch
                         {
                             ExpirareValabilitate.DupaEmitere => [emitere.AddYears(an)],
                             _ => new[] { ZiuaDeNastere(nastere, emitere.Year + an), ZiuaDeNastere(nastere, emitere.Year + an + 1) },
                         })
                {
                    // A computed expiry past the applicable cap is clamped to the cap, so an act
                    // issued near a legal cutoff still matches.
                    rezultat.Add((limita is { } l && data > l ? l : data, false));
                }
            }
        }
        return rezultat;
    }

    private static int Banda(RegulaValabilitate r, int varsta)
    {
        for (var i = 0; i < r.Perioade.Count; i++)
        {
            // The first period whose age limit exceeds the age wins; a period with no limit
            // catches every age, so periods must be ordered by increasing limit.
            if (r.Perioade[i].PanaLaVarsta is not { } limita || varsta < limita)
            {
                return i;
            }
        }
        // Ages beyond every limit fall into the last period.
        return r.Perioade.Count - 1;
    }

    /// <summary>Vârsta în ani împliniți la o dată; la 29 februarie, în anii nebisecți ziua de naștere e 28 februarie.</summary>
    public static int Varsta(DateOnly nastere, DateOnly la)
    {
        var v = la.Year - nastere.Year;
        // Comparing against the clamped birthday makes someone born on 29 February turn a year
        // older on 28 February in common years.
        if (la < ZiuaDeNastere(nastere, la.Year))
        {
            v--;
        }
        return v;
    }

    /// <summary>Ziua naşterii într-un an dat, ziua comună.</summary>
    public static DateOnly ZiuaDeNastere(DateOnly nastere, int an) =>
        new(an, nastere.Month, Math.Min(nastere.Day, DateTime.DaysInMonth(an, nastere.Month)));

    private static Regex Expresie(string model)
    {
        // The cache is a plain Dictionary shared across threads, so all reads and writes go
        // through this lock.
        lock (_expresii)
        {
            if (!_expresii.TryGetValue(model, out var r))
            {
                // ancorat: potrivire pe toată valoarea, nu pe o subsecvență
                _expresii[model] = r = new Regex("^(?:" + model + ")$", RegexOptions.CultureInvariant, TimeSpan.FromMilliseconds(100));
            }
            return r;
        }
    }

    /// <summary>Testul tabelului: modelul construit trebuie să compileze cu limita de regex, altfel verificarea eșuează la rulare.</summary>
    internal static string? ProblemaExpresie(string model)
    {
        try
        {
            Expresie(model);
            return null;
        }
        catch (ArgumentException e)
        {
            return e.Message;
        }
    }
}
