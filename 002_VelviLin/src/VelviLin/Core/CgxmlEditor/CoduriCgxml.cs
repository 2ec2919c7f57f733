namespace VelviLin.Core.CgxmlEditor
{
    using System;
    using System.Linq;
    using System.Windows.Input;
    using VelviLin.Core.CgxmlEditor.Nomenclatoare;

    /// <summary>Coduri și valori fixe folosite în documentele CGXML.</summary>
    public static class CoduriCgxml
    {
        public const string Notare = "NOTATION";
        public const string InscrierePosesie = "POSESION_REGISTATION";
        public const string Proprietate = "PROPRIETATE";
        public const string CotaFractionara = "FRACTION_QUOTA";
        public const string Neidentificat = "NEIDENTIFICAT";
        /// <summary>Valori CNP convenționale.</summary>
        public const string CnpNecunoscut = "9999999999999";
        public const string CnpNeidentificat = "0000000000000";
        public const string Romania = "RO";
        public const string ParteaProprietate = "2";
        public const string ParteaSarcini = "3";

        /// <summary>Elementul din lista modurilor de dobândire găsit după cod sau denumire normalizată.</summary>
        public static ElementLista Constituire(ListaCoduri moduriDobandire) =>
            moduriDobandire.Elemente.FirstOrDefault(a =>
                TextCautare.Normalizeaza(a.Cod) == baa.cal.aXo() ||
                TextCautare.Normalizeaza(a.Denumire) == baa.cal.aXo());

        /// <summary>
        /// Tipul de act este pașaport dacă denumirea sa normalizată începe cu prefixul cunoscut.
        /// </summary>
        public static bool EstePasaport(ElementLista tipAct) =>
            tipAct != null && TextCautare.Normalizeaza(tipAct.Denumire)
                .StartsWith(baa.cal.aLl(), StringComparison.Ordinal);
    }

    /// <summary>
    /// Comandă simplă pentru butoanele interfeței; reevaluarea o face CommandManager.
    /// </summary>
    public sealed class Comanda : ICommand
    {
        readonly Action<object> _executa;
        readonly Func<object, bool> _poate;
        public Comanda(Action<object> executa, Func<object, bool> poate = null)
        {
            _executa = executa;
            _poate = poate;
        }
        /// <summary>Comanda fără parametru: acțiunea și condiția ignoră parametrul primit.</summary>
        public Comanda(Action executa, Func<bool> poate = null)
            : this(_ => executa(), poate == null ? null : _ => poate()) { }
        /// <summary>
        /// Requery is left to CommandManager, so CanExecute is re-evaluated when WPF suggests it
        /// rather than on an explicit raise.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        /// <summary>
        /// With no predicate, the command can always execute.
        /// </summary>
        public bool CanExecute(object parameter) => _poate?.Invoke(parameter) ?? true;
        public void Execute(object parameter)
        {
            // CanExecute is checked again here so that calls made directly, not through the UI,
            // respect the predicate.
            if (CanExecute(parameter)) _executa(parameter);
        }
    }
}
