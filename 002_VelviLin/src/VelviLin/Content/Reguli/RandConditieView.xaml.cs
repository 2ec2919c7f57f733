/*
 * An editor control for a single rule condition. It shows one of three panels, depending on the
 * condition's type (field comparison, function check or free expression), and writes each edit
 * straight back into the RandConditie it was given. Reincarca fills the controls from that object,
 * and the selection and text handlers update the object and raise Schimbat. The _fara flag is
 * raised while the code itself changes controls, so the handlers those changes trigger neither
 * write back nor announce anything. Deleting is only requested through CerereStergere; the control
 * never removes itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace VelviLin.Content.Reguli
{
    /// <summary>Editorul pentru o condiție.</summary>
    public partial class RandConditieView : UserControl
    {
        /// <summary>Toate operatorii, în ordinea în care se văd.</summary>
        private static readonly OptiuneOperator[] TotiOperatorii =
        [
            new(RuleEngine.OperatorCamp.EsteGol, "este gol"),
            new(RuleEngine.OperatorCamp.EsteCompletat, "este completat"),
            new(RuleEngine.OperatorCamp.EgalCu, "egal cu"),
            new(RuleEngine.OperatorCamp.DiferitDe, "diferit de"),
            new(RuleEngine.OperatorCamp.MaiMareDecat, "mai mare decât"),
            new(RuleEngine.OperatorCamp.MaiMicDecat, "mai mic decât"),
            new(RuleEngine.OperatorCamp.CelPutin, "cel puțin de"),
            new(RuleEngine.OperatorCamp.CelMult, "cel mult de"),
            new(RuleEngine.OperatorCamp.EsteDa, "este Da"),
            new(RuleEngine.OperatorCamp.EsteNu, "este Nu")
        ];

        /// <summary>
        /// Shared with the field selector, the value editor, every argument editor and the type
        /// lookups, so all of them resolve paths against the same context.
        /// </summary>
        private readonly RuleEngine.ContextRegula _context;
        /// <summary>
        /// Holds the argument editors currently shown; AfiseazaArgumente clears and rebuilds it
        /// each time it runs.
        /// </summary>
        private readonly List<EditorValoare> _argumente = [];

        /// <summary>
        /// While true, every change handler returns early and Anunta stays silent, so control
        /// updates made by the code do not loop back into Rand or raise Schimbat.
        /// </summary>
        private bool _fara;

        public RandConditieView(RuleEngine.RandConditie rand,
            RuleEngine.ContextRegula context, bool modificabil)
        {
            InitializeComponent();
            Rand = rand;
            _context = context;
            selCamp.Context = context;
            editorValoare.Context = context;
            // În condiție se aleg doar funcțiile cu valoare de adevăr;
            // „Nu" le inversează.
            cmbFunctie.ItemsSource = RuleEngine.CatalogReguli.Variante(
                v => v.IntoarceAdevaratFals).ToList();
            // A read-only row hides the delete button and disables the whole control, so no
            // handler can run from user input.
            btnSterge.Visibility = modificabil
                ? Visibility.Visible : Visibility.Collapsed;
            IsEnabled = modificabil;
            // This runs only after cmbFunctie.ItemsSource is set, because the Verificare branch
            // looks up the selected variant in that list.
            Reincarca();
        }

        /// <summary>Condiția editată.</summary>
        public RuleEngine.RandConditie Rand { get; }

        /// <summary>Se anunță când condiția se schimbă.</summary>
        public event EventHandler? Schimbat;
        /// <summary>
        /// Raised only by the delete button; the owner decides whether to remove the row.
        /// </summary>
        public event EventHandler? CerereStergere;

        private void Reincarca()
        {
            // The finally block lowers the flag again even when a step throws, so the handlers do
            // not stay muted.
            _fara = true;
            try
            {
                // First throws if no ComboBoxItem has a Tag equal to the enum name, so the type
                // list must cover every TipRandConditie value.
                cmbTip.SelectedItem = cmbTip.Items.OfType<ComboBoxItem>()
                    .First(item => (string?)item.Tag == Rand.Tip.ToString());

                pnlCamp.Visibility = Rand.Tip == RuleEngine.TipRandConditie.Camp
                    ? Visibility.Visible : Visibility.Collapsed;
                pnlVerificare.Visibility =
                    Rand.Tip == RuleEngine.TipRandConditie.Verificare
                        ? Visibility.Visible : Visibility.Collapsed;
                pnlExpresie.Visibility =
                    Rand.Tip == RuleEngine.TipRandConditie.Expresie
                        ? Visibility.Visible : Visibility.Collapsed;

                // Only the panel for the current type is filled; the other panels keep their old
                // contents but stay hidden.
                switch (Rand.Tip)
                {
                    case RuleEngine.TipRandConditie.Camp:
                        selCamp.Cale = Rand.Cale;
                        // Loading passes false, so it never rewrites the stored operator or value.
                        ActualizeazaOperatori(schimbaValoare: false);
                        break;

                    case RuleEngine.TipRandConditie.Verificare:
                        chkNu.IsChecked = Rand.Negat;
                        // The stored arguments are read as values so the catalog can pick the
                        // overload that matches them; if none matches, the function's first
                        // variant is used.
                        var argumente = Rand.Argumente
                            .Select(RuleEngine.ExpresieRegula.CitesteValoarea).ToList();
                        var functie = RuleEngine.CatalogReguli.Functie(Rand.Functie);
                        var varianta = functie?.Varianta(argumente)
                                       ?? functie?.Variante.FirstOrDefault();
                        // Matching is by reference against the list filtered to true/false
                        // variants, so a variant outside that list leaves nothing selected.
                        cmbFunctie.SelectedItem = cmbFunctie.ItemsSource is IEnumerable<RuleEngine.VariantaFunctie> variante
                            ? variante.FirstOrDefault(v => ReferenceEquals(v, varianta)) : null;
                        if (cmbFunctie.SelectedItem == null && !string.IsNullOrWhiteSpace(Rand.Functie))
                            lblDescriere.Text = "Funcția " + Rand.Functie + " nu mai există.";
                        AfiseazaArgumente(varianta);
                        break;

                    case RuleEngine.TipRandConditie.Expresie:
                        txtExpresie.Text = Rand.Text;
                        ValideazaExpresia();
                        break;
                }
            }
            finally
            {
                _fara = false;
            }
        }

        /// <summary>Tipul valorii din câmp, dacă e știut.</summary>
        private RuleEngine.TipValoareCamp? TipCamp()
        {
            // Returns null when the path's type is unknown; the operator filter then keeps all ten
            // operators.
            var tip = RuleEngine.CatalogReguli.TipCale(Rand.Cale, _context);
            return tip == null ? null : RuleEngine.CatalogReguli.TipValoareDe(tip);
        }

        /// <summary>
        /// Operatorii potriviți tipului câmpului ales: doar „este Da"/„este
        /// Nu" pentru câmpurile Da/Nu, doar comparațiile pentru numere.
        ///
        /// <paramref name="schimbaValoare"/> e fals la încărcare (când
        /// listăm operatorii posibili pentru condiția existentă) și
        /// adevărat la schimbarea câmpului sau a operatorului — atunci, dacă
        /// operatorul nu se mai potrivește cu noul câmp, alegerea se
        /// mută la primul operator potrivit, ca valoarea și câmpul să
        /// rămână în acord.
        /// </summary>
        private void ActualizeazaOperatori(bool schimbaValoare)
        {
            var tip = TipCamp();

            // For example, a number field keeps the six comparisons, a text field keeps eight (all
            // but EsteDa and EsteNu), a Da/Nu field keeps only EsteDa and EsteNu, and any other
            // type keeps all ten.
            var optiuni = TotiOperatorii
                .Where(o => tip == RuleEngine.TipValoareCamp.DaNu
                    ? o.Operator is RuleEngine.OperatorCamp.EsteDa
                        or RuleEngine.OperatorCamp.EsteNu
                    : tip == RuleEngine.TipValoareCamp.Numar
                        ? o.Operator is not (RuleEngine.OperatorCamp.EsteGol
                            or RuleEngine.OperatorCamp.EsteCompletat
                            or RuleEngine.OperatorCamp.EsteDa
                            or RuleEngine.OperatorCamp.EsteNu)
                        : tip == RuleEngine.TipValoareCamp.Text
                            ? o.Operator != RuleEngine.OperatorCamp.EsteDa
                                && o.Operator != RuleEngine.OperatorCamp.EsteNu
                            : true)
                .ToList();
            // For example, a number field with a stored EsteGol puts EsteGol at the front on load,
            // so the existing condition still shows; after a user change, the operator becomes
            // EgalCu, the first entry in the number list.
            if (optiuni.All(o => o.Operator != Rand.Operator))
            {
                if (schimbaValoare)
                    Rand.Operator = optiuni[0].Operator;
                else
                    optiuni.Insert(0, TotiOperatorii.First(o => o.Operator == Rand.Operator));
            }

            cmbOperator.ItemsSource = optiuni;
            // This lookup always succeeds, because the branch above guarantees that Rand.Operator
            // is in optiuni, and every filter keeps at least two operators.
            cmbOperator.SelectedItem = optiuni.First(o => o.Operator == Rand.Operator);

            // For operators that take no value, the editor is hidden and the method stops without
            // touching Rand.Valoare.
            var cereValoare = RuleEngine.RandConditie.CereValoare(Rand.Operator);
            editorValoare.Visibility = cereValoare ? Visibility.Visible : Visibility.Collapsed;
            if (!cereValoare)
                return;

            editorValoare.TipAsteptat = RuleEngine.CatalogReguli.TipCale(Rand.Cale, _context);
            // A blank value gets a default only on a change: "0" for numbers and the quoted empty
            // string otherwise. Switching a number field to MaiMareDecat with a blank value
            // therefore stores "0".
            if (schimbaValoare && string.IsNullOrWhiteSpace(Rand.Valoare))
                Rand.Valoare = tip == RuleEngine.TipValoareCamp.Numar ? "0" : "\"\"";
            editorValoare.Expresie = Rand.Valoare;
        }

        /// <summary>Afișează argumentele funcției alese.</summary>
        private void AfiseazaArgumente(RuleEngine.VariantaFunctie? varianta)
        {
            // The old editors are dropped before rebuilding; with a null variant the list stays
            // empty and the description is left as it was.
            lstArgumente.Children.Clear();
            _argumente.Clear();

            if (varianta == null)
                return;
            lblDescriere.Text = varianta.Descriere;

            // Condiția poate avea mai puține argumente decât parametrii
            // variantei alese; cele lipsă se completează goale.
            while (Rand.Argumente.Count < varianta.Parametri.Count)
                Rand.Argumente.Add("");

            // Each parameter gets one row, with a 110-pixel label column and the editor in the
            // remaining width. Stored arguments beyond the parameter count are kept but not shown.
            for (var i = 0; i < varianta.Parametri.Count; i++)
            {
                var parametru = varianta.Parametri[i];
                var rand = new Grid { Margin = new Thickness(0, 0, 0, 6) };
                rand.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(110) });
                rand.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                var eticheta = new TextBlock
                {
                    Text = parametru.Eticheta,
                    TextWrapping = TextWrapping.Wrap,
                    Margin = new Thickness(0, 6, 8, 0),
                    FontSize = 11.5
                };
                eticheta.SetResourceReference(TextBlock.ForegroundProperty, "VelviLin.Text.Secondary");
                rand.Children.Add(eticheta);

                var editor = new EditorValoare
                {
                    PermiteFunctii = false,
                    TipAsteptat = parametru.Tip,
                    Context = _context,
                    Expresie = Rand.Argumente[i]
                };
                // A copy of i is taken because a for-loop variable is shared by all iterations;
                // without it, every handler would write to index Count and throw.
                var index = i;
                // The handler is attached after Expresie is set in the initializer, so filling the
                // editor does not write back or announce.
                editor.ExpresieSchimbata += (_, _) =>
                {
                    Rand.Argumente[index] = editor.Expresie;
                    Anunta();
                };
                Grid.SetColumn(editor, 1);
                rand.Children.Add(editor);

                lstArgumente.Children.Add(rand);
                _argumente.Add(editor);
            }
        }

        /// <summary>Arată problema de sintaxă a expresiei sau descrierea ei.</summary>
        private void ValideazaExpresia()
        {
            // A syntax problem takes precedence and is shown in the danger colour; only an
            // expression that parses gets its description, in the secondary colour.
            var problema = RuleEngine.ExpresieRegula.ProblemaSintaxa(txtExpresie.Text);
            lblExpresie.Text = problema
                               ?? RuleEngine.DescriereRegula.Conditie(txtExpresie.Text, _context);
            lblExpresie.SetResourceReference(TextBlock.ForegroundProperty, problema == null
                ? "VelviLin.Text.Secondary" : "VelviLin.Brush.DangerText");
        }

        private void Anunta()
        {
            if (!_fara)
                Schimbat?.Invoke(this, EventArgs.Empty);
        }

        private void Tip_Schimbat(object sender, SelectionChangedEventArgs e)
        {
            // Changes made during a reload are ignored, as is any item whose Tag is not the name
            // of a TipRandConditie.
            if (_fara || cmbTip.SelectedItem is not ComboBoxItem item
                || item.Tag is not string tag
                || !Enum.TryParse(tag, out RuleEngine.TipRandConditie tip))
                return;

            // La schimbarea tipului, condiția veche se păstrează ca text,
            // ca să nu se piardă ce s-a scris.
            var vechea = RuleEngine.ExpresieRegula.Scrie(Rand.CatreExpresie());
            Rand.Tip = tip;
            if (tip == RuleEngine.TipRandConditie.Expresie)
                Rand.Text = vechea;
            else if (tip == RuleEngine.TipRandConditie.Verificare
                     && string.IsNullOrWhiteSpace(Rand.Functie))
            {
                // Switching to Verificare with no function picks the first listed true/false
                // variant and fills in its example arguments.
                var varianta = (cmbFunctie.ItemsSource as IEnumerable<RuleEngine.VariantaFunctie>)
                    ?.FirstOrDefault();
                if (varianta != null)
                {
                    Rand.Functie = varianta.Nume;
                    Rand.Argumente = EditorValoare.ArgumenteDupaExemplu(varianta);
                }
            }
            // Reincarca shows the new type, and Anunta runs afterwards because Reincarca leaves
            // _fara false.
            Reincarca();
            Anunta();
        }

        private void Camp_Schimbat(object? sender, EventArgs e)
        {
            // Rand.Cale is written first because TipCamp reads it. The update runs under _fara
            // because setting cmbOperator's selection would otherwise enter Operator_Schimbat.
            Rand.Cale = selCamp.Cale;
            _fara = true;
            try
            {
                ActualizeazaOperatori(schimbaValoare: true);
            }
            finally
            {
                _fara = false;
            }
            Anunta();
        }

        private void Operator_Schimbat(object sender, SelectionChangedEventArgs e)
        {
            if (_fara || cmbOperator.SelectedItem is not OptiuneOperator optiune)
                return;
            Rand.Operator = optiune.Operator;
            // An operator such as EsteGol takes no value, so any old value is cleared.
            if (!RuleEngine.RandConditie.CereValoare(optiune.Operator))
                Rand.Valoare = "";
            _fara = true;
            try
            {
                // Under _fara, because setting SelectedItem inside ActualizeazaOperatori would
                // otherwise enter this handler again.
                ActualizeazaOperatori(schimbaValoare: true);
            }
            finally
            {
                _fara = false;
            }
            Anunta();
        }

        private void Valoare_Schimbata(object? sender, EventArgs e)
        {
            if (_fara)
                return;
            Rand.Valoare = editorValoare.Expresie;
            Anunta();
        }

        private void Negat_Schimbat(object sender, RoutedEventArgs e)
        {
            if (_fara)
                return;
            // An indeterminate (null) checkbox counts as not negated.
            Rand.Negat = chkNu.IsChecked == true;
            Anunta();
        }

        private void Functie_Schimbata(object sender, SelectionChangedEventArgs e)
        {
            if (_fara || cmbFunctie.SelectedItem is not RuleEngine.VariantaFunctie varianta)
                return;
            Rand.Functie = varianta.Nume;
            // Picking a variant replaces all arguments with that variant's example ones, so
            // earlier argument values are lost.
            Rand.Argumente = EditorValoare.ArgumenteDupaExemplu(varianta);
            _fara = true;
            try
            {
                AfiseazaArgumente(varianta);
            }
            finally
            {
                _fara = false;
            }
            Anunta();
        }

        private void Expresie_Schimbata(object sender, TextChangedEventArgs e)
        {
            if (_fara)
                return;
            // The text is stored even when it has a syntax error; validation only changes the
            // label.
            Rand.Text = txtExpresie.Text;
            ValideazaExpresia();
            Anunta();
        }

        private void Sterge_Click(object sender, RoutedEventArgs e)
            => CerereStergere?.Invoke(this, EventArgs.Empty);

        /// <summary>Operatorii ca opțiuni afișabile.</summary>
        public sealed record OptiuneOperator(RuleEngine.OperatorCamp Operator, string Text)
        {
            /// <summary>
            /// The combo box shows each option through ToString, so this is the visible operator
            /// label.
            /// </summary>
            public override string ToString() => Text;
        }
    }
}
