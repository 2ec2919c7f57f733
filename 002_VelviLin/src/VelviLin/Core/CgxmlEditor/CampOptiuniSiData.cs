/*
 * Two editable field types record a current value and a saved baseline, and report a change while
 * the two differ. CampOptiuni holds one selected code out of a fixed list of Optiune objects. Each
 * option works out its Ales state by comparing its code with the field's code, ignoring case, and
 * selects itself by writing that code back to the field. CampData keeps the text the user typed
 * apart from the ISO value that is persisted, and parses the text as dd.MM.yyyy to update that
 * value. Both fields snapshot and restore their state through CitesteStarea and AplicaStarea, and
 * MarcheazaSalvat moves the baseline to the current value.
 */
namespace VelviLin.Core.CgxmlEditor
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Threading;

    /// <summary>Câmp-nomenclator cu elementele din context.</summary>
    public sealed class CampOptiuni : Camp
    {
        /// <summary>
        /// _initial holds the code from construction or from the last MarcheazaSalvat, and
        /// EsteModificat compares _cod against it.
        /// </summary>
        string _cod, _initial;

        /// <summary>Identificator unic al grupului de opțiuni.</summary>
        public string IdGrup { get; } = string.Concat(baa.cal.BiC(), Interlocked.Increment(ref s_grupuri).ToString(
            CultureInfo.InvariantCulture));

        public CampOptiuni(string cheie, string eticheta,
            IEnumerable<(string Cod, string Text)> optiuni, string cod)
            : base(cheie, eticheta)
        {
            // A blank code becomes null and any other code is trimmed, so " 12 " is stored as
            // "12". Current and baseline start equal, so a new field does not report a change.
            _cod = _initial = string.IsNullOrWhiteSpace(cod) ? null : cod.Trim();
            // The options are built once, each holding a reference back to this field, and the
            // list does not change afterwards.
            Optiuni = optiuni.Select(CreeazaOptiune).ToList();
        }

        public IReadOnlyList<Optiune> Optiuni { get; }

        public string Cod
        {
            get => _cod;
            set
            {
                // The setter turns a blank value into null but does not trim it, unlike the
                // constructor.
                if (string.IsNullOrWhiteSpace(value)) value = null;
                // This is an ordinal comparison, so changing "ab" to "AB" counts as a change even
                // though Ales treats the two as equal.
                if (_cod == value) return;
                _cod = value;
                Anunta(baa.cal.BiB());
                // Every option is notified because one new code changes Ales on both the option
                // that was selected before and the one selected now.
                foreach (var optiune in Optiuni) optiune.AnuntaAles();
                LaSchimbare(false);
            }
        }

        public override bool EsteModificat => _cod != _initial;

        public override bool EsteGol => _cod == null;

        internal override void MarcheazaSalvat()
        {
            _initial = _cod;
            Anunta(baa.cal.BBg());
        }
        internal override object CitesteStarea() => _cod;
        /// <summary>
        /// Restores a snapshot taken by CitesteStarea, so the value must be the string or null that
        /// CitesteStarea returned.
        /// </summary>
        internal override void AplicaStarea(object stare)
        {
            // The cast accepts a string or null; any other object throws InvalidCastException.
            _cod = (string)stare;
            Anunta(baa.cal.BiB());
            foreach (var optiune in Optiuni) optiune.AnuntaAles();
            LaSchimbare(false);
        }
        Optiune CreeazaOptiune((string Cod, string Text) o) => new(this, o.Cod, o.Text);

        /// <summary>
        /// This counter is shared by all instances and incremented with Interlocked, so each
        /// instance gets a distinct IdGrup suffix even when instances are built on several threads.
        /// </summary>
        static int s_grupuri;

        public sealed class Optiune : Observabil
        {
            readonly CampOptiuni _camp;

            internal Optiune(CampOptiuni camp, string cod, string text)
            {
                _camp = camp;
                Cod = cod;
                Text = text;
            }

            public string Cod { get; }
            public string Text { get; }
            public CampOptiuni Camp => _camp;

            public bool Ales
            {
                get => string.Equals(_camp.Cod, Cod, StringComparison.OrdinalIgnoreCase);
                // Setting false has no effect; an option is deselected only when another code is
                // set on the field.
                set { if (value) _camp.Cod = Cod; }
            }

            internal void AnuntaAles() => Anunta(baa.cal.aUC());
        }
    }

    /// <summary>Câmp text cu formularul de dată separat de textul exact persistat.</summary>
    public sealed class CampData : Camp
    {
        const string FormatEcran = "dd.MM.yyyy";
        /// <summary>
        /// _text is what the user sees and _iso is what gets persisted; _initialIso is the baseline
        /// for EsteModificat.
        /// </summary>
        string _text, _initialIso, _iso;

        public CampData(string cheie, string eticheta, string iso)
            : base(cheie, eticheta)
        {
            _iso = _initialIso = string.IsNullOrWhiteSpace(iso) ? null : iso;
            // An ISO value that parses is shown in dd.MM.yyyy form, and one that does not parse is
            // shown unchanged.
            _text = TextEcran(_iso);
        }

        public string Text
        {
            get => _text;
            set
            {
                if (_text == value) return;
                _text = value;

                // Blank text clears the ISO value. Text that fails to parse leaves _iso as it was,
                // so Iso and EsteModificat keep the last valid date while ProblemaFormat reports
                // the bad text.
                if (string.IsNullOrWhiteSpace(value))
                    _iso = null;
                else if (DateTime.TryParseExact(value.Trim(), FormatEcran,
                    CultureInfo.InvariantCulture, DateTimeStyles.None, out var dupa))
                {
                    // The previous ISO value, or the baseline if the field was cleared, is passed
                    // along. Retyping the same calendar day therefore keeps the stored string,
                    // including any time part, and the field does not count as modified.
                    _iso = CaIso(dupa, _iso ?? _initialIso);
                }

                Anunta(baa.cal.afA());
                Anunta(baa.cal.BIX());
                LaSchimbare(false);
            }
        }

        /// <summary>Valoarea atributului persistat, păstrată dacă formularul nu este interpretabil.</summary>
        public string Iso => _iso;
        /// <summary>
        /// The text is parsed again on every read; the result is null when the text is empty or
        /// valid.
        /// </summary>
        public string ProblemaFormat => !string.IsNullOrWhiteSpace(_text) &&
            !DateTime.TryParseExact(_text.Trim(), FormatEcran,
                CultureInfo.InvariantCulture, DateTimeStyles.None, out _)
                ? baa.cal.Bib()
                : null;

        /// <summary>
        /// Only the ISO value is compared, so unparsable text alone never counts as a change.
        /// </summary>
        public override bool EsteModificat => _iso != _initialIso;
        public override bool EsteGol => _iso == null;

        internal override void MarcheazaSalvat()
        {
            _initialIso = _iso;
            Anunta(baa.cal.BBg());
        }

        /// <summary>
        /// The snapshot is a pair of text and ISO value, so a restore brings back invalid text
        /// together with the value it left in place.
        /// </summary>
        internal override object CitesteStarea() => (_text, _iso);

        internal override void AplicaStarea(object stare)
        {
            (_text, _iso) = ((string, string))stare;
            Anunta(baa.cal.afA());
            Anunta(baa.cal.BIX());
            LaSchimbare(false);
        }

        static string TextEcran(string iso)
        {
            if (string.IsNullOrWhiteSpace(iso)) return null;
            return DateTime.TryParse(iso, CultureInfo.InvariantCulture,
                DateTimeStyles.RoundtripKind, out var d)
                ? d.ToString(FormatEcran, CultureInfo.InvariantCulture)
                : iso;
        }

        static string CaIso(DateTime d, string vechi)
        {
            // Only the date parts are compared; the time and the kind of the old value play no
            // role in the match.
            if (vechi != null && DateTime.TryParse(vechi, CultureInfo.InvariantCulture,
                    DateTimeStyles.RoundtripKind, out var existenta) && existenta.Date == d.Date)
            {
                return vechi;
            }
            // Otherwise the new day is written with the pattern from baa.cal.JG() under the
            // invariant culture.
            return d.ToString(baa.cal.JG(), CultureInfo.InvariantCulture);
        }
    }
}
