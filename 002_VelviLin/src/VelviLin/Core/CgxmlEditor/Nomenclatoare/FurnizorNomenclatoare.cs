/*
 * Serves the current lookup data to the editor and defines the dropdown list and search types
 * built on it. Curent returns a forced snapshot if one is set. Otherwise, under a lock, it
 * rebuilds a snapshot from the data loader whenever the invalid flag is raised, and keeps the
 * previous or empty snapshot if that read throws. Invalideaza only raises the flag and the
 * Actualizat event, so the rebuild happens on the next read of Curent. ListaCoduri sorts elements
 * by name and indexes them by exact and loose code, while ElementLista and TextCautare precompute
 * the normalized text that Filtreaza matches against.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace VelviLin.Core.CgxmlEditor.Nomenclatoare
{
    /// <summary>
    /// Sursa de nomenclatoare a aplicației. Instantaneul curent se reconstruiește din
    /// ConfigLoader.DataLoader.Instance după invalidare.
    /// </summary>
    public static class FurnizorNomenclatoare
    {
        /// <summary>
        /// Serializes rebuilds in Curent so two readers never build at once.
        /// </summary>
        private static readonly object _lacat = new();
        private static InstantaneuNomenclatoare? _curent;
        /// <summary>
        /// When non-null it overrides the loader-built snapshot; it is read and written without the
        /// lock.
        /// </summary>
        private static InstantaneuNomenclatoare? _fortat;
        /// <summary>
        /// Starts true so the first read of Curent builds a snapshot; volatile so a flag set by
        /// Invalideaza on one thread is seen by a reader on another.
        /// </summary>
        private static volatile bool _invalid = true;

        /// <summary>Declanșat la invalidare sau la forțarea unui instantaneu.</summary>
        public static event Action? Actualizat;

        public static InstantaneuNomenclatoare Curent
        {
            get
            {
                // A forced snapshot wins even while the invalid flag is set, and no lock is taken
                // for it.
                if (_fortat is not null)
                    return _fortat;
                lock (_lacat)
                {
                    if (_invalid || _curent is null)
                    {
                        try
                        {
                            // The flag is cleared only after a successful build, so a failed read
                            // is retried on the next access.
                            _curent = InstantaneuNomenclatoare.DinDataLoader(ConfigLoader.DataLoader.Instance);
                            _invalid = false;
                        }
                        // Datele de configurare nu pot fi citite: se păstrează instantaneul
                        // anterior sau cel vid.
                        catch (Exception ex) when (ex is InvalidOperationException
                                                   or IndexOutOfRangeException
                                                   or ArgumentException
                                                   or NullReferenceException)
                        {
                        }
                    }
                    // Until some build succeeds _curent stays null and callers get the empty
                    // snapshot instead.
                    return _curent ?? InstantaneuNomenclatoare.Gol;
                }
            }
        }

        public static void Invalideaza()
        {
            // No rebuild happens here; subscribers that read Curent in response trigger it.
            _invalid = true;
            // With a WPF application running, subscribers are notified later on its dispatcher
            // thread; without one they run at once on the caller's thread.
            var d = System.Windows.Application.Current?.Dispatcher;
            if (d is null)
                Actualizat?.Invoke();
            else
                d.BeginInvoke(() => Actualizat?.Invoke());
        }

        /// <summary>Forțează un instantaneu fix; cu null se revine la DataLoader.</summary>
        internal static void ForteazaInstantaneu(InstantaneuNomenclatoare? instantaneu)
        {
            // Null returns Curent to loader-built data; unlike Invalideaza, the event fires
            // synchronously on the calling thread.
            _fortat = instantaneu;
            Actualizat?.Invoke();
        }
    }

    /// <summary>Un element al unei liste derulante: codul (ce se salvează) și denumirea (ce se vede).</summary>
    public sealed class ElementLista
    {
        public ElementLista(string cod, string denumire, bool necunoscut = false)
        {
            Cod = cod;
            // A blank name falls back to the code, so code "12" with name " " displays as "12".
            Denumire = string.IsNullOrWhiteSpace(denumire) ? cod : denumire.Trim();
            Necunoscut = necunoscut;
            // Search key from code and name together, e.g. code "A1" and name "Pășune" give "a1
            // pasune".
            Cautare = TextCautare.Normalizeaza(Cod + " " + Denumire);
        }

        public string Cod { get; }
        public string Denumire { get; }

        /// <summary>
        /// Codul care nu există în nomenclator.
        /// </summary>
        public bool Necunoscut { get; }

        /// <summary>
        /// Unknown codes show the code plus a marker, so a value missing from the list stays
        /// visible.
        /// </summary>
        public string Afisat => Necunoscut ? $"{Cod}  (necunoscut)" : Denumire;

        internal string Cautare { get; }

        public override string ToString() => Afisat;
    }

    /// <summary>
    /// Lista de valori a unui nomenclator: cod → denumire, sortată după denumire.
    /// </summary>
    public sealed class ListaCoduri
    {
        private readonly Dictionary<string, ElementLista> _dupaCod;
        private readonly Dictionary<string, ElementLista> _dupaCodLiber;

        public ListaCoduri(string nume, IEnumerable<KeyValuePair<string, string>> coduri)
        {
            Nume = nume;
            // Blank keys are dropped; order is by displayed name with Romanian rules, ignoring
            // case.
            Elemente = coduri.Where(kv => !string.IsNullOrWhiteSpace(kv.Key))
                             .Select(kv => new ElementLista(kv.Key, kv.Value))
                             .OrderBy(e => e.Denumire, System.StringComparer.Create(
                                 new System.Globalization.CultureInfo("ro-RO"), ignoreCase: true))
                             .ToList();
            // Exact ordinal index; the second index below holds trimmed, uppercased codes.
            _dupaCod = new Dictionary<string, ElementLista>(StringComparer.Ordinal);
            _dupaCodLiber = new Dictionary<string, ElementLista>(StringComparer.Ordinal);
            foreach (var e in Elemente)
            {
                // TryAdd keeps the element earliest by name when codes collide, e.g. " a" and "A"
                // in the loose index.
                _dupaCod.TryAdd(e.Cod, e);
                _dupaCodLiber.TryAdd(Normalizeaza(e.Cod), e);
            }
        }

        public string Nume { get; }
        public IReadOnlyList<ElementLista> Elemente { get; }
        public bool EsteGoala => Elemente.Count == 0;

        /// <summary>Codul exact; dacă lipsește, compară fără majuscule și spații externe.</summary>
        public ElementLista? Gaseste(string? cod)
        {
            if (string.IsNullOrWhiteSpace(cod))
                return null;
            // Exact match first, then loose: "a " finds the element coded "A" when no code is
            // exactly "a ".
            return _dupaCod.TryGetValue(cod, out var e) ? e : _dupaCodLiber.GetValueOrDefault(Normalizeaza(cod));
        }

        /// <summary>
        /// Element pentru un cod din XML; codurile neînregistrate în nomenclator nu se
        /// pierd — apar marcate „(necunoscut)".
        /// </summary>
        public ElementLista? ElementPentru(string? cod)
        {
            if (string.IsNullOrWhiteSpace(cod))
                return null;
            // A miss yields a new element marked unknown on each call; it is not added to
            // Elemente.
            return Gaseste(cod) ?? new ElementLista(cod, cod, necunoscut: true);
        }

        public IEnumerable<ElementLista> Filtreaza(string? text)
        {
            string cautat = TextCautare.Normalizeaza(text ?? "");
            // Blank filter text normalizes to "" and returns every element; otherwise an ordinal
            // substring test on the precomputed key, so "PASAJ" matches "Pasaje".
            return cautat.Length == 0 ? Elemente : Elemente.Where(e => e.Cautare.Contains(cautat, StringComparison.Ordinal));
        }

        private static string Normalizeaza(string s) => s.Trim().ToUpperInvariant();
    }

    /// <summary>Potrivire insensibilă la majuscule și diacritice („PASAJ" găsește „Pasaje").</summary>
    public static class TextCautare
    {
        public static string Normalizeaza(string? text)
        {
            if (string.IsNullOrEmpty(text))
                return "";
            var sb = new System.Text.StringBuilder(text.Length);
            // FormD splits letters from their diacritic marks so the check below can drop the
            // marks.
            var desc = text.Normalize(System.Text.NormalizationForm.FormD);
            bool spatiu = false;
            foreach (char c in desc)
            {
                if (System.Globalization.CharUnicodeInfo.GetUnicodeCategory(c) ==
                    System.Globalization.UnicodeCategory.NonSpacingMark)
                    continue;
                if (char.IsWhiteSpace(c))
                {
                    // Whitespace runs collapse to one space; leading and trailing whitespace
                    // vanish because a space is written only before a later character, e.g. "
                    // Str.\t Mare " becomes "str. mare".
                    spatiu = sb.Length > 0;
                    continue;
                }
                if (spatiu)
                {
                    sb.Append(' ');
                    spatiu = false;
                }
                sb.Append(char.ToLowerInvariant(c));
            }
            return sb.ToString();
        }
    }
}
