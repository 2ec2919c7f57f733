using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using RuleEngine;
using VelviLin.Content.Reguli;

namespace VelviLin.Content
{
    /// <summary>
    ///     Starea editorului de reguli: câmpurile, arborele cu selecția lui și comenzile pe noduri.
    /// </summary>
    public partial class RuleEditorView
    {
        /// <summary>Câți pași de anulare se păstrează.</summary>
        private const int PasiAnulare = 100;

        /// <summary>Pus cât timp codul însuși schimbă controalele: handler-ele nu consideră schimbarea o editare.</summary>
        private bool _fara;
        private NodRegulaVM? _selectat;
        private FisierReguli? _fisier;
        private FisierReguliVM? _fisierVM;
        private bool _modificabil;
        private bool _modificat;
        private string? _folderSector;
        private DispatcherTimer _temporizator;
        private bool _xmlEditat;
        private bool _xmlRegulaEditat;
        private string? _eroareFisier;
        private DateTime? _dataPeDisc;
        private string? _cheieEditare;
        private ConditieSimpla? _conditie;
        private Window? _fereastra;

        /// <summary>Șabloanele meniului de adăugare: numele și fragmentul XML.</summary>
        private static readonly (string Nume, string Xml)[] Sabloane =
        {
            ("Dacă, cu mesaj", "<daca conditie=\"\"><mesaj text=\"\" severitate=\"eroare\" /></daca>"),
            ("Pentru fiecare, cu mesaj", "<pentrufiecare colectie=\"\"><mesaj text=\"\" severitate=\"avertisment\" /></pentrufiecare>"),
        };

        #region Arborele

        /// <summary>
        ///     Reface arborele din fișierul deschis și reselectează nodul dat, altfel pe cel de la
        ///     <paramref name="traseu"/>, altfel pe cel selectat; <paramref name="fortat"/> reafișează și XML-ul editat.
        /// </summary>
        private void ConstruiesteArbore(bool fortat, IReadOnlyList<int>? traseu = null, NodRegula? nod = null)
        {
            // The target is read before the lists are cleared. The given node wins, then the path,
            // then the current selection.
            var ales = nod ?? NodDupaTraseu(traseu) ?? _selectat?.Nod;
            // While _fara is set, selection and expansion changes caused by clearing and refilling
            // are not treated as user edits. The finally block resets it even if building throws.
            _fara = true;
            try
            {
                _noduri.Clear();
                _vmDupaNod.Clear();
                if (_fisier != null)
                    foreach (var n in _fisier.Noduri)
                        _noduri.Add(CreeazaNodVM(n, null, ContextRegula.Document));
            }
            finally
            {
                _fara = false;
            }
            EvidentiazaProblemeleInArbore();
            listaProbleme.ItemsSource = _probleme.OrderBy(p => p.Gravitate).Select(CreeazaProblemaVM).ToList();
            // A node that is absent from the rebuilt tree is replaced by null. Passing it on would
            // send SelecteazaTraseul back into the rebuild.
            SelecteazaTraseul(null, ales != null && _vmDupaNod.ContainsKey(ales) ? ales : null);
            ReafiseazaXml(fortat);
        }

        private NodRegulaVM CreeazaNodVM(NodRegula nod, NodRegulaVM? parinte, ContextRegula context)
        {
            // The collapsed state is kept per model node, which survives rebuilds while the view
            // models are recreated. The initializer runs before the handler below is attached, so
            // restoring it does not touch _restranse.
            var vm = new NodRegulaVM(nod, parinte, context) { IsExpanded = !_restranse.Contains(nod) };
            _vmDupaNod[nod] = vm;
            vm.Reimprospateaza();
            vm.ActivSchimbare += SeteazaActiva;
            vm.PropertyChanged += (_, e) =>
            {
                // nodurile restrânse rămân restrânse la reconstruire
                if (e.PropertyName != nameof(NodRegulaVM.IsExpanded) || _fara) return;
                if (vm.IsExpanded) _restranse.Remove(nod);
                else _restranse.Add(nod);
            };
            foreach (var copil in nod.Copii)
                vm.Copii.Add(CreeazaNodVM(copil, vm, vm.ContextInterior));
            return vm;
        }

        /// <summary>Selectează nodul dat sau, dacă lipsește, pe cel de la traseul dat; null = nimic.</summary>
        private void SelecteazaTraseul(IReadOnlyList<int>? traseu, NodRegula? nod)
        {
            nod ??= NodDupaTraseu(traseu);
            NodRegulaVM? vm = null;
            // A node with no view model comes from a changed file, so the tree is rebuilt with it
            // selected. ConstruiesteArbore passes a node back here only if the rebuilt map
            // contains it, so this recursion stops after one level.
            if (nod != null && !_vmDupaNod.TryGetValue(nod, out vm))
            {
                // fișierul s-a schimbat (anulare, XML aplicat): arborele se reface întâi
                ConstruiesteArbore(false, null, nod);
                return;
            }

            // același nod, într-un arbore refăcut: formularul rămâne cum e (utilizatorul poate fi în mijlocul editării)
            var acelasiNod = vm != null && ReferenceEquals(_selectat?.Nod, vm.Nod);
            if (_selectat != null && _selectat != vm)
                _selectat.IsSelected = false;
            _selectat = vm;
            if (vm != null)
            {
                // These expansions run with _fara off, so ancestors of a selected node are also
                // removed from _restranse.
                for (var p = vm.Parinte; p != null; p = p.Parinte)
                    p.IsExpanded = true;
                // Setting IsSelected raises SelectedItemChanged. _fara and the reference check
                // there stop it from reentering.
                _fara = true;
                vm.IsSelected = true;
                _fara = false;
            }
            if (!acelasiNod)
            {
                _cheieEditare = null;
                ReconstruiesteFormular();
            }
            ActualizeazaButoane();
        }

        private void Arbore_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Changes made by code, and the tree reporting the view model that is already
            // selected, are ignored.
            if (_fara || arbore.SelectedItem is not NodRegulaVM vm || ReferenceEquals(vm, _selectat))
                return;
            SelecteazaTraseul(null, vm.Nod);
        }

        /// <summary>Pozițiile nodului, de la rădăcină în jos, ca să poată fi regăsit într-un fișier refăcut.</summary>
        private IReadOnlyList<int>? TraseulNodului(NodRegulaVM? vm)
        {
            if (vm == null) return null;
            var traseu = new List<int>();
            for (var n = vm; n != null; n = n.Parinte)
                traseu.Insert(0, (n.Parinte?.Copii ?? _noduri).IndexOf(n));
            return traseu.Contains(-1) ? null : traseu;
        }

        private NodRegula? NodDupaTraseu(IReadOnlyList<int>? traseu)
        {
            if (traseu == null || _fisier == null) return null;
            NodRegula? nod = null;
            var lista = _fisier.Noduri;
            foreach (var i in traseu)
            {
                // An index out of range stops the walk at the deepest node found so far, so a path
                // into a removed child falls back to its parent. An invalid first index gives
                // null.
                if (i < 0 || i >= lista.Count) return nod;
                nod = lista[i];
                lista = nod.Copii;
            }
            return nod;
        }

        /// <summary>Lista din care face parte nodul (copiii părintelui, sau rădăcina fișierului).</summary>
        private List<NodRegula> GasesteSeturiFrate(NodRegulaVM vm)
            => vm.Parinte?.Nod.Copii ?? _fisier!.Noduri;

        private void EvidentiazaProblemeleInArbore()
        {
            foreach (var vm in _vmDupaNod.Values)
            {
                var ale = _probleme.Where(p => ReferenceEquals(p.Nod, vm.Nod)).ToList();
                // The node shows the smallest Gravitate among its problems, matching the ascending
                // order of the problem list.
                vm.GravitateProbleme = ale.Count == 0 ? null : ale.Min(p => p.Gravitate);
                vm.TextProbleme = ale.Count == 0 ? null : string.Join("\n", ale.Select(p => p.Mesaj));
            }
        }

        private bool ProblemaRegulaSelectata(ProblemaRegula p)
            => _selectat != null && ReferenceEquals(p.Nod, _selectat.Nod);

        private ProblemaVM CreeazaProblemaVM(ProblemaRegula p)
            => new(p, p.Nod != null && _vmDupaNod.TryGetValue(p.Nod, out var vm) ? vm : null);

        private MesajTestVM CreeazaMesajTestVM(MesajSimulare m)
        {
            NodRegulaVM? vm = null;
            if (m.Regula != null) _vmDupaNod.TryGetValue(m.Regula, out vm);
            return new MesajTestVM(m, vm, vm?.Titlu);
        }

        /// <summary>
        /// Only 1 takes the singular. Example: Plurale(3, "regulă", "reguli") gives "3 reguli", and
        /// 0 gives "0 reguli".
        /// </summary>
        private static string Plurale(int numar, string singular, string plural)
            => numar == 1 ? "1 " + singular : numar + " " + plural;

        #endregion

        #region Comenzile pe noduri

        /// <summary>După o schimbare a regulilor pe disc, rezultatul testului afișat nu mai e valabil (null = oricare document).</summary>
        private void InvalideazaDocsSelectate(DocumentTestVM? document)
        {
            // A null document hides the result whatever document is selected.
            if (document == null || Equals(cmbDocumentTest.SelectedItem, document))
                pnlRezultatTest.Visibility = Visibility.Collapsed;
        }

        private void Temporizator_Tick(object? sender, EventArgs e)
        {
            // The timer is stopped first, so one start gives one rebuild.
            _temporizator.Stop();
            ReconstruiesteArboreAcum();
        }

        private void SeteazaActiva(NodRegulaVM vm, bool activ)
        {
            // The state is refreshed even when nothing changes, so a checkbox toggled in a
            // read-only file shows the model's value again.
            if (!_modificabil || vm.Nod.Activ == activ)
            {
                vm.ReimprospateazaStarea();
                return;
            }
            // The undo step is recorded before the change, so undo restores the previous state.
            MementoPentruSchimbarea(null);
            vm.Nod.Activ = activ;
            vm.ReimprospateazaStarea();
            if (ReferenceEquals(vm, _selectat))
            {
                // _fara keeps the checkbox handler from treating this update as a second edit.
                _fara = true;
                chkActiva.IsChecked = activ;
                _fara = false;
            }
            TrateazaModificareaSursei();
        }

        private void ComutaActiv()
        {
            if (_selectat != null) SeteazaActiva(_selectat, !_selectat.Nod.Activ);
        }

        /// <summary>Pune nodurile după cel selectat (sau la sfârșitul fișierului) și îl selectează pe primul.</summary>
        private void InsereazaNoduri(params NodRegula[] noduri)
        {
            if (_fisier == null || !_modificabil || noduri.Length == 0) return;
            MementoPentruSchimbarea(null);
            var lista = _selectat != null ? GasesteSeturiFrate(_selectat) : _fisier.Noduri;
            // New nodes go right after the selected node among its siblings. Example: with the
            // selection at index 2, they take indexes 3 onward.
            var index = _selectat != null ? lista.IndexOf(_selectat.Nod) + 1 : lista.Count;
            lista.InsertRange(index, noduri);
            DupaSchimbareaStructurii(noduri[0]);
        }

        private void AdaugaNod(TipNodRegula tip) => InsereazaNoduri(new NodRegula(tip));

        private void Duplica()
        {
            if (_selectat != null) InsereazaNoduri(_selectat.Nod.Cloneaza());
        }

        /// <summary>Copiază XML-ul nodului selectat în clipboard.</summary>
        private void Copiaza()
        {
            if (_selectat == null) return;
            try
            {
                Clipboard.SetText(FisierReguli.CatreFragment(new[] { _selectat.Nod }));
            }
            catch (Exception ex)
            {
                VelviLin.Helpers.MessageManager.SendStatus(ex.Message, System.Windows.Media.Brushes.Orange);
            }
        }

        /// <summary>Nodul trece în clipboard și iese din fișier, ca să fie lipit în altă parte.</summary>
        private void Decupeaza()
        {
            // The copy runs first, while _selectat still points at the node.
            Copiaza();
            Elimina();
        }

        /// <summary>Regulile din clipboard (XML) se inserează după nodul selectat.</summary>
        private void Lipeste()
        {
            try
            {
                // Any exception from the clipboard or parsing is shown in the status bar and
                // nothing is inserted. An empty fragment inserts nothing.
                InsereazaNoduri(FisierReguli.DinFragment(Clipboard.GetText()).ToArray());
            }
            catch (Exception ex)
            {
                VelviLin.Helpers.MessageManager.SendStatus(ex.Message, System.Windows.Media.Brushes.Orange);
            }
        }

        private void Elimina()
        {
            if (_selectat == null || !_modificabil) return;
            MementoPentruSchimbarea(null);
            var lista = GasesteSeturiFrate(_selectat);
            var index = lista.IndexOf(_selectat.Nod);
            lista.RemoveAt(index);
            // The next selection is the node that moved into the freed index, else the previous
            // sibling, else the parent. It is null when the root list becomes empty.
            var urmator = index < lista.Count ? lista[index] : index > 0 ? lista[index - 1] : _selectat.Parinte?.Nod;
            // The removed node must not be reselected. Clearing _selectat also keeps
            // ConstruiesteArbore from falling back to it and makes the form rebuild.
            _selectat = null;
            DupaSchimbareaStructurii(urmator);
        }

        private void MutaSus() => Muta(i => i - 1);
        private void MutaJos() => Muta(i => i + 1);
        private void MutaSusCapat() => Muta(_ => 0);
        private void MutaJosCapat() => Muta(_ => int.MaxValue);

        private void Muta(Func<int, int> pozitieNoua)
        {
            if (_selectat == null || !_modificabil) return;
            var lista = GasesteSeturiFrate(_selectat);
            var index = lista.IndexOf(_selectat.Nod);
            // Math.Clamp keeps the target inside the sibling list, so int.MaxValue means the last
            // position and moving the first node up leaves it in place. Example: with 5 siblings
            // and the node at index 4, MutaJos asks for 5, which is clamped to 4, so nothing
            // happens.
            var nou = Math.Clamp(pozitieNoua(index), 0, lista.Count - 1);
            // The undo step is recorded only when the position really changes, so no empty undo
            // steps are stored.
            if (index < 0 || nou == index) return;
            MementoPentruSchimbarea(null);
            var nod = _selectat.Nod;
            lista.RemoveAt(index);
            lista.Insert(nou, nod);
            DupaSchimbareaStructurii(nod);
        }

        /// <summary>Nodul intră la sfârșitul blocului de deasupra lui.</summary>
        private void InBloc()
        {
            if (_selectat == null || !_modificabil) return;
            var lista = GasesteSeturiFrate(_selectat);
            var index = lista.IndexOf(_selectat.Nod);
            // The first node has no block above it and cannot enter one.
            if (index <= 0 || !lista[index - 1].EsteBloc) return;
            MementoPentruSchimbarea(null);
            var nod = _selectat.Nod;
            lista.RemoveAt(index);
            // The removal happened after index-1, so index-1 still points at the block above.
            lista[index - 1].Copii.Add(nod);
            DupaSchimbareaStructurii(nod);
        }

        /// <summary>Nodul iese din blocul lui și vine imediat după el.</summary>
        private void DinBloc()
        {
            if (_selectat?.Parinte == null || !_modificabil) return;
            MementoPentruSchimbarea(null);
            var nod = _selectat.Nod;
            var bloc = _selectat.Parinte;
            // The node is inside the block, so removing it does not shift the block's index in the
            // list above.
            bloc.Nod.Copii.Remove(nod);
            var sus = GasesteSeturiFrate(bloc);
            sus.Insert(sus.IndexOf(bloc.Nod) + 1, nod);
            DupaSchimbareaStructurii(nod);
        }

        private void DupaSchimbareaStructurii(NodRegula? deSelectat)
        {
            VerificaSiEvidentiaza();
            // The steps run in order: check, rebuild with the chosen node selected, then handle
            // the source change.
            ConstruiesteArbore(false, null, deSelectat);
            TrateazaModificareaSursei();
        }

        private void CopiazaInSector()
        {
            if (_fisierVM?.Set != null) Adauga(ModFisierReguli.Copie, _fisierVM.Set);
        }

        private void BtnAdauga_Click(object sender, RoutedEventArgs e)
        {
            var meniu = new ContextMenu { PlacementTarget = btnAdauga, Placement = PlacementMode.Bottom };
            foreach (var element in ElementeMeniuAdaugare())
                meniu.Items.Add(element);
            meniu.IsOpen = true;
        }

        private void BtnDuplica_Click(object sender, RoutedEventArgs e) => Duplica();
        private void BtnStergeRegula_Click(object sender, RoutedEventArgs e) => Elimina();
        private void BtnSus_Click(object sender, RoutedEventArgs e) => MutaSus();
        private void BtnJos_Click(object sender, RoutedEventArgs e) => MutaJos();
        private void BtnInBloc_Click(object sender, RoutedEventArgs e) => InBloc();
        private void BtnDinBloc_Click(object sender, RoutedEventArgs e) => DinBloc();

        /// <summary>Un element de meniu cu text, explicație și acțiune.</summary>
        private static MenuItem Elem(string text, string? explicatie, Action actiune)
        {
            var element = new MenuItem { Header = text, ToolTip = string.IsNullOrEmpty(explicatie) ? null : explicatie };
            element.Click += (_, _) => actiune();
            return element;
        }

        /// <summary>Pictograma unui element de meniu: pictogramele lipsesc, locul rămâne gol.</summary>
        private static object? Imagine(string? nume) => null;

        #endregion
    }
}
