/*
 * Wraps one sector-verification element together with its CGXML document and optional IE-import
 * comparison as a bindable row. The constructor derives the dossar text, the IE text, the subtitle
 * and the badges once, so they do not change later. Mentiune and Vazut are the only mutable state.
 * Each real change to them raises PropertyChanged for the properties that depend on it, then fires
 * Schimbat. Rezultat takes a snapshot of that state for reporting.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using DocumentManager;
using VelviLin.Core.Verificare;
using PresetManager;

namespace VelviLin.Content
{
    /// <summary>Felul unei insigne afișate pe rândul unui element verificat.</summary>
    public enum TipInsigna { Info, Avertisment, Eliminat, Modificat, Adaugat }

    // InsignaVM: clasa din ViewModele.cs.

    /// <summary>Un element al verificării de sector: documentul CGXML, comparația cu importul IE și starea verificării (mențiune, văzut).</summary>
    public sealed class CgxmlVerificatVM : INotifyPropertyChanged
    {
        private string _mentiune = "";
        private bool _vazut;

        public CgxmlVerificatVM(ElementVerificare element, CGXmlDoc doc, ComparatieImportIE? comparatie, PartiImobil? partiImobil = null)
        {
            Element     = element;
            Doc         = doc;
            Parti       = partiImobil;
            Comparatie  = comparatie;
            // A piece number is appended only when a dossar number exists, so "12" and "3" give
            // "12/3", and a piece with no dossar is dropped.
            string dosar = string.IsNullOrWhiteSpace(doc.NrDosar) ? "" : doc.NrDosar.Trim();
            if (dosar.Length > 0 && !string.IsNullOrWhiteSpace(doc.dosarPieceNR))
                dosar += "/" + doc.dosarPieceNR.Trim();
            Dosar  = dosar;
            Ie     = string.IsNullOrWhiteSpace(doc.IeEfectiv) ? "" : doc.IeEfectiv.Trim();
            // The subtitle reads, for example, "IE 45 · dosar 12/3", or "(fără IE)" when the IE is
            // blank.
            var titlu = new List<string> { Ie.Length > 0 ? "IE " + Ie : "(fără IE)" };
            if (dosar.Length > 0) titlu.Add("dosar " + dosar);
            Subtitlu = string.Join(" · ", titlu);
            // Runs last because Construieste reads Element, Comparatie and CalePdf, which must
            // already be assigned.
            Insigne  = Construieste();
        }

        public ElementVerificare     Element    { get; }
        public CGXmlDoc              Doc        { get; }
        /// <summary>Părțile imobilului; null dacă nu s-au primit.</summary>
        public PartiImobil?          Parti      { get; }
        /// <summary>Comparația cu importul IE; null dacă nu există.</summary>
        public ComparatieImportIE?   Comparatie { get; }

        public int    Id       => Element.Id;
        public string Titlu    => "CFF IE " + Id;
        public string Subtitlu { get; }
        public string Dosar    { get; }
        public string Ie       { get; }
        public string? CalePdf => Element.CalePdf;
        public bool    ArePdf  => CalePdf != null;

        public IReadOnlyList<InsignaVM> Insigne { get; }

        /// <summary>
        /// A comparison counts only when it exists and PoateFiImportat is true.
        /// </summary>
        public bool AreComparatieIe => Comparatie?.PoateFiImportat ?? false;

        /// <summary>
        /// Adds six change counters, for example 2 added entries plus 1 modified land field gives
        /// 3; it is 0 when there is no importable comparison.
        /// </summary>
        public int Diferente => AreComparatieIe
            ? Comparatie!.InscrieriAdaugate + Comparatie.InscrieriEliminate + Comparatie.InscrieriModificate
              + Comparatie.CampuriTerenModificate + Comparatie.CladiriModificate + Comparatie.ParceleModificate
            : 0;

        public string Mentiune
        {
            get => _mentiune; set
            {
                // A null value is stored as "", and setting the same text again does nothing.
                string nou = value ?? "";
                if (_mentiune == nou) return;
                // The dependent properties are notified only when the text flips between blank and
                // non-blank, so "a" to "ab" raises only Mentiune.
                var aveaMentiune = AreMentiune;
                _mentiune = nou;
                Notifica(nameof(Mentiune));
                if (aveaMentiune != AreMentiune)
                { Notifica(nameof(AreMentiune)); Notifica(nameof(StareText)); Notifica(nameof(AreStare)); }
                Schimbat?.Invoke();
            }
        }
        public bool   AreMentiune => !string.IsNullOrWhiteSpace(_mentiune);
        public bool   Vazut       { get => _vazut; set { if (_vazut == value) return; _vazut = value; Notifica(nameof(Vazut)); Notifica(nameof(StareText)); Notifica(nameof(AreStare)); Schimbat?.Invoke(); } }
        /// <summary>
        /// A mention takes precedence over the seen flag.
        /// </summary>
        public string StareText   => AreMentiune ? "✓ Mențiune" : (Vazut ? "◇ verificat" : "");
        public bool   AreStare    => StareText.Length > 0;

        public event System.Action? Schimbat;

        /// <summary>
        /// Blank IE and dossar become null, and the mention is trimmed or null when it is
        /// whitespace only.
        /// </summary>
        public RezultatVerificare Rezultat() => new(
            Id, Element.Motiv, Element.ParteaIII, Ie.Length > 0 ? Ie : null,
            Dosar.Length > 0 ? Dosar : null, ArePdf, Vazut, AreMentiune ? Mentiune.Trim() : null);

        private List<InsignaVM> Construieste()
        {
            var insigne = new List<InsignaVM>();
            if (Element.Motiv.HasFlag(MotivVerificare.Esantion))    insigne.Add(new InsignaVM("Eșantion", TipInsigna.Info));
            if (Element.Motiv.HasFlag(MotivVerificare.FaraDosarIe)) insigne.Add(new InsignaVM("CFF fără dosar SES", TipInsigna.Info));
            if (Element.Motiv.HasFlag(MotivVerificare.ParteaIII))   insigne.Add(new InsignaVM(("⚑ " + VerificareSector.Descriere(Element.ParteaIII)).Trim(), TipInsigna.Avertisment));
            if (!ArePdf)               insigne.Add(new InsignaVM("Lipsește PDF SES", TipInsigna.Eliminat));
            // A comparison that cannot be imported gets "IE inactiv" only for the IeInactiv state,
            // and every other state shows "IE inexistent"; the else-if keeps difference badges to
            // importable comparisons.
            if (Comparatie != null && !Comparatie.PoateFiImportat)
                insigne.Add(new InsignaVM(Comparatie.Stare == StareComparatieIE.IeInactiv ? "IE inactiv"
                                          : "IE inexistent",     TipInsigna.Eliminat));
            else if (AreComparatieIe)
            {
                int dif = Diferente;
                // Zero differences means the IE brings no new data; one or more is flagged as
                // suspect.
                insigne.Add(dif switch
                {
                    0     => new InsignaVM("IE fără modificări — nu are date noi", TipInsigna.Adaugat),
                    1     => new InsignaVM("1 modificare IE — suspectă", TipInsigna.Modificat),
                    var d => new InsignaVM($"{d}" + " modificări IE — suspecte", TipInsigna.Modificat),
                });
                // Uncounted IE errors are not part of Diferente and get their own Info badge.
                if (Comparatie!.GreseliIeNenumarate > 0)
                    insigne.Add(new InsignaVM(Comparatie.GreseliIeNenumarate != 1
                                              ? $"{Comparatie.GreseliIeNenumarate} modificări IE nenumărate"
                                              : "o modificare IE nenumărată", TipInsigna.Info));
            }
            return insigne;
        }

        public event PropertyChangedEventHandler? PropertyChanged;
        /// <summary>
        /// The caller's member name is the default, though every call here passes the name
        /// explicitly.
        /// </summary>
        private void Notifica([CallerMemberName] string? nume = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nume));
    }
}
