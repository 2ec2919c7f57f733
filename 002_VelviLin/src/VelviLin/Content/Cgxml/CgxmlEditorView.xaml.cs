/*
 * Code-behind for a CGXML editor control that puts keyboard shortcuts, dialogs and visual-tree
 * navigation around an EditorCgxmlVM attached through Leaga. Leaga moves the event subscriptions
 * from any previous view model to the new one, makes it the DataContext and relays its
 * StareSchimbata to the host. Property changes on the view model drive the view: a new selection
 * expands the tree down to that entity, a page change switches between the plan host and the
 * scroll viewer, and section or field targets are scrolled into view. These reactions are deferred
 * with Dispatcher.BeginInvoke at Loaded priority, so the templates exist before the visual tree is
 * searched.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using VelviLin.Core.CgxmlEditor;
using Microsoft.Win32;
using static baa.cal;
using WpfMessageBox = System.Windows.MessageBox;
using WpfMessageBoxButton = System.Windows.MessageBoxButton;
using WpfMessageBoxImage = System.Windows.MessageBoxImage;
using WpfMessageBoxResult = System.Windows.MessageBoxResult;

namespace VelviLin.Content.Cgxml
{
    public partial class CgxmlEditorView : UserControl, IDocumentInFila, IDialoguriEditor
    {
        /// <summary>
        /// Null until Leaga is first called; handlers that use it return early while it is null.
        /// </summary>
        private EditorCgxmlVM? _vm;

        // folderul ultimului export, memorat static — durează cât rulează aplicația
        private static string? _ultimulFolderExport;

        public CgxmlEditorView()
        {
            InitializeComponent();
            // PreviewKeyDown tunnels, so the shortcuts are seen before the focused control handles
            // the key. Enter navigation uses the page's bubbling KeyDown instead, so a control
            // that consumes Enter keeps it.
            PreviewKeyDown += RedemareOLE;
            pagina.KeyDown += NavigheazaCampuri;
            plan.CerereNavigare += SelecteazaEntitatea;
        }

        private void SelecteazaEntitatea(EntitateVM entitate)
        {
            // Clicks on the plan and tree selections both end in Selectat, the property VIModif
            // watches to reveal the entity in the tree.
            if (_vm != null) _vm.Selectat = entitate;
        }

        private void ArboreSelectieSchimbata(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (_vm != null && e.NewValue is EntitateVM entitate) _vm.Selectat = entitate;
        }
        
        // RedemareOLE interceptează Ctrl+F ca drum scurt spre Cauta.
        private void RedemareOLE(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F && Keyboard.Modifiers == ModifierKeys.Control)
            {
                txtCautare.Focus();
                txtCautare.SelectAll();
                e.Handled = true;
                return;
            }
            // Ctrl+Z/Ctrl+Y/Ctrl+Shift+Z rămân disponibile din orice focus, în afara
            // casetelor de text care nu sunt câmpuri ale documentului.
            if (_vm != null && AnulareRefacere(e, out var refacere)
                && !(e.OriginalSource is TextBox caseta && caseta.DataContext is not Camp))
            {
                // Text boxes not bound to a Camp, such as the search box, keep their own text
                // undo. The key is marked handled even when the command cannot execute, so it
                // never reaches the focused control.
                var comanda = refacere ? _vm.Reface : _vm.Anuleaza;
                if (comanda.CanExecute(null)) comanda.Execute(null);
                e.Handled = true;
            }
        }

        // Ctrl+Z anulează; Ctrl+Y și Ctrl+Shift+Z refac.

        private static bool AnulareRefacere(KeyEventArgs e, out bool refacere)
        {
            // Modifiers are compared for equality, so an extra Alt defeats every combination.
            // Example: Ctrl+Z returns true with refacere false; Ctrl+Shift+Z returns true with
            // refacere true; Ctrl+Shift+Y returns false.
            var ctrl = Keyboard.Modifiers;
            refacere = e.Key == Key.Y && ctrl == ModifierKeys.Control
                || e.Key == Key.Z && ctrl == (ModifierKeys.Control | ModifierKeys.Shift);
            return refacere || e.Key == Key.Z && ctrl == ModifierKeys.Control;
        }

        // NavigheazaCampuri mută Enter de la un câmp într-altul.

        private void NavigheazaCampuri(object sender, KeyEventArgs e)
        {
            // AcceptsReturn: în câmpurile de mai multe rânduri, Enter rămâne rând nou.
            if (e.Key != Key.Enter || Keyboard.Modifiers != ModifierKeys.None) return;
            // A multi-line TextBox falls through both branches and gets no handling here. Any
            // other control, such as a combo box, also keeps Enter.
            if (e.OriginalSource is TextBox t && !t.AcceptsReturn)
            {
                t.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                e.Handled = true;
            }
            else if (e.OriginalSource is CheckBox cb)
            {
                cb.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                e.Handled = true;
            }
        }

        private void RezolvaClickProblema(object sender, MouseButtonEventArgs e)
        {
            if (_vm == null) return;
            // ContainerFromElement walks up from the clicked element to its ListViewItem. A click
            // outside any item yields null, and nothing happens.
            var container = ItemsControl.ContainerFromElement(listaProbleme, (DependencyObject)e.OriginalSource) as ListViewItem;
            if (container?.DataContext is Problema p) _vm.Navigheaza(p);
        }

        private void RezolvaEnterProblema(object sender, KeyEventArgs e)
        {
            // Keyboard counterpart of the click handler, acting on the list's current selection.
            if (e.Key == Key.Enter && _vm != null && listaProbleme.SelectedItem is Problema p)
            {
                _vm.Navigheaza(p);
                e.Handled = true;
            }
        }

        private WpfMessageBoxResult Arata(string text, string titlu,
            WpfMessageBoxButton butoane, WpfMessageBoxImage icon)
        {
            // When the control is hosted in a window, the box is owned by it and stays on top of
            // it; otherwise it is shown without an owner.
            var owner = Window.GetWindow(this);
            return owner == null ? WpfMessageBox.Show(text, titlu, butoane, icon) : WpfMessageBox.Show(owner, text, titlu, butoane, icon);
        }

        /// <summary>
        /// Yes maps to true and No to false. Cancel, or closing the box, maps to null.
        /// </summary>
        public bool? IntreabaSalvarea(string text) =>
            Arata(text, lr(), WpfMessageBoxButton.YesNoCancel, WpfMessageBoxImage.Warning) switch
            {
                WpfMessageBoxResult.Yes => true,
                WpfMessageBoxResult.No => false,
                _ => null
            };

        public bool Confirma(string text, string titlu) =>
            Arata(text, titlu, WpfMessageBoxButton.YesNo, WpfMessageBoxImage.Question) == WpfMessageBoxResult.Yes;

        public void Informeaza(string text, string titlu) =>
            Arata(text, titlu, WpfMessageBoxButton.OK, WpfMessageBoxImage.Information);

        public string? AlegeFisierNou(string? caleCurenta)
        {
            // Without a current path, the name box starts as "*" and no initial directory is set.
            var dlg = new SaveFileDialog
            {
                Title = "Selectează fișierul CGXML",
                Filter = "Document CGXML|*.cgxml",
                FileName = caleCurenta != null ? Path.GetFileName(caleCurenta) : "*",
                InitialDirectory = caleCurenta != null ? Path.GetDirectoryName(caleCurenta) : null,
                OverwritePrompt = true
            };
            // ShowDialog returns bool?, and only an explicit true counts as confirmation, so
            // cancelling returns null.
            return dlg.ShowDialog(Window.GetWindow(this)) == true ? dlg.FileName : null;
        }

        // Alege numai calea exportului. Folderul ultimului export
        // e memorat static — durează cât rulează aplicația.
        public string? AlegeFisierExport(string numeImplicit)
        {
            var dlg = new SaveFileDialog
            {
                Title = "Exportă documentul CGXML",
                Filter = "Document CGXML|*.cgxml",
                FileName = numeImplicit,
                InitialDirectory = _ultimulFolderExport,
                OverwritePrompt = true
            };
            if (dlg.ShowDialog(Window.GetWindow(this)) != true) return null;

            // The folder is stored only after a confirmed choice, so cancelling keeps the previous
            // one. Because the field is static, every editor view shares it.
            _ultimulFolderExport = Path.GetDirectoryName(dlg.FileName);
            return dlg.FileName;
        }

        public EditorCgxmlVM? Editor => _vm;

        public void Leaga(EditorCgxmlVM vm)
        {
            // Handlers are detached from the previous view model first, so it can no longer call
            // into this view after the swap.
            if (_vm != null)
            {
                _vm.PropertyChanged -= VIModif;
                _vm.StareSchimbata -= SemnalizeazaSchimbarea;
                _vm.CerereFocus -= PuneFocus;
                _vm.DocumentInlocuit -= ActualizeazaPlanul;
            }
            _vm = vm;
            DataContext = vm;
            vm.PropertyChanged += VIModif;
            vm.StareSchimbata += SemnalizeazaSchimbarea;
            vm.CerereFocus += PuneFocus;
            vm.DocumentInlocuit += ActualizeazaPlanul;
            // A view model with no selection starts on the document's Teren entity.
            if (vm.Selectat == null) vm.Selectat = vm.Document.Teren;
            // No view-model event has fired yet for this binding, so the plan visibility is set
            // and the host is notified directly.
            ActualizeazaPlanul();
            StareSchimbata?.Invoke();
        }

        /// <summary>
        /// Raised by Leaga and relayed from the view model's own StareSchimbata.
        /// </summary>
        public event Action? StareSchimbata;

        public string? CaleDocument => _vm?.CaleDocument;

        /// <summary>
        /// With no view model bound, the document counts as unmodified, and ConfirmaInchiderea
        /// allows closing.
        /// </summary>
        public bool IsModified => _vm?.IsModified ?? false;

        public bool ConfirmaInchiderea() => _vm?.ConfirmaInchiderea() ?? true;

        public void Elibereaza() => _vm?.Elibereaza();

        public void FisierMutat(string caleNoua) => _vm?.FisierMutat(caleNoua);

        private void SemnalizeazaSchimbarea() => StareSchimbata?.Invoke();

        // Planul se arată în locul paginii derulabile când pagina curentă e planul.
        private void ActualizeazaPlanul()
        {
            if (_vm == null) return;
            // Example: when Pagina is a PlanVM, the plan host is visible and the scroll viewer
            // collapsed; otherwise it is the reverse. Plan is assigned in both cases, so it is
            // current whenever the page switches.
            bool estePlan = _vm.Pagina is PlanVM;
            plan.Plan = _vm.Document.Plan;
            gazdaPlan.Visibility = estePlan ? Visibility.Visible : Visibility.Collapsed;
            derulare.Visibility = estePlan ? Visibility.Collapsed : Visibility.Visible;
        }

        private void VIModif(object? sender, PropertyChangedEventArgs e)
        {
            if (_vm == null) return;
            switch (e.PropertyName)
            {
                case nameof(EditorCgxmlVM.Selectat):
                    // Deferred to Loaded priority so tree containers for newly bound items exist
                    // before DeschideStramosii searches them.
                    if (_vm.Selectat != null) Dispatcher.BeginInvoke(
                        DispatcherPriority.Loaded,
                        (Action)(() => AduSelectatInVedere()));
                    break;
                // A guard clause compares the property name with a value obtained at run time. The
                // view scrolls to the top only when no target section is set, since a target
                // section sets the scroll position itself.
                case var nume when nume == BBk():
                    ActualizeazaPlanul();
                    if (_vm.SectiuneTinta == null) derulare.ScrollToTop();
                    break;
                case nameof(EditorCgxmlVM.SectiuneTinta):
                    // Copied to a local, so the deferred call uses the target as it was when the
                    // change was raised.
                    var tinta = _vm.SectiuneTinta;
                    if (tinta != null) Dispatcher.BeginInvoke(
                        DispatcherPriority.Loaded,
                        (Action)(() => AduSectiuneaInVedere(tinta)));
                    break;
                case nameof(EditorCgxmlVM.PanouProbleme):
                    if (_vm.PanouProbleme)
                        randProbleme.Height = _inaltimeProbleme;
                    else
                    {
                        // The height is saved only when it is positive, so closing an already
                        // collapsed panel keeps the remembered value. Example: a panel dragged to
                        // 250 and closed stores 250, and reopening restores 250 instead of the
                        // initial 190.
                        if (randProbleme.Height.Value > 0d) _inaltimeProbleme = randProbleme.Height;
                        randProbleme.Height = new GridLength(0);
                    }
                    break;
            }
        }
        
        // _inaltimeProbleme memorează înălțimea ultimului panou deschis,
        // astfel ca el să revină la aceeași înălțime cu care a fost închis.
        
        private GridLength _inaltimeProbleme = new GridLength(190);

        /// <summary>
        /// Deferred so the field's editor template is generated before AplicaFocusul searches for
        /// it.
        /// </summary>
        private void PuneFocus(Camp camp) => Dispatcher.BeginInvoke(DispatcherPriority.Loaded, (Action)(() => AplicaFocusul(camp)));

        private void AplicaFocusul(Camp camp)
        {
            // UpdateLayout forces pending templates to be applied, so the search can find freshly
            // created elements. The search returns silently when no element matches.
            pagina.UpdateLayout();
            if (CautaElement<FrameworkElement>(pagina, fe => ReferenceEquals(fe.DataContext, camp) && (Equals(fe.Tag, BlM()) || fe is CheckBox)) is not FrameworkElement elem) return;
            elem.BringIntoView();
            // For AlegereCuCautare, focus goes to its inner CasetaText rather than to the control
            // itself.
            if (elem is AlegereCuCautare ac) ac.CasetaText.Focus(); else elem.Focus();
        }
        
        // Containerul unui element din arbore; dacă nu e încă generat, îl aduce
        // în vedere prin panoul virtualizat și reîncearcă.

        private TreeViewItem? Gaseste(ItemsControl container, object entitate)
        {
            if (container.ItemContainerGenerator.ContainerFromItem(entitate) is TreeViewItem gasit)
                return gasit;

            container.ApplyTemplate();
            container.UpdateLayout();

            // Returns null when the entity is not among the container's Items, or when no
            // VirtualizingStackPanel is found under it.
            var pozitie = container.Items.IndexOf(entitate);
            if (pozitie >= 0)
            {
                // Depth-first search returns the first VirtualizingStackPanel under the container.
                var panel = CautaElement<VirtualizingStackPanel>(container,null);
                if (panel != null)
                {
                    panel.BringIndexIntoViewPublic(pozitie);
                    container.UpdateLayout();   // materializează containerul adus în visual tree
                }
            }
            return container.ItemContainerGenerator.ContainerFromItem(entitate) as TreeViewItem;
        }

        /// <summary>
        /// Called only from VIModif after it has checked that Selectat is not null.
        /// </summary>
        private void AduSelectatInVedere() => DeschideStramosii(_vm.Selectat);

        // Deschide în arbore strămoșii entității și o selectează.

        private void DeschideStramosii(EntitateVM entitate)
        {
            // The walk starts at the tree root, so Stramosi is consumed from the top down. It
            // stops at the first level whose container cannot be found. If the entity itself never
            // occurs in Stramosi, its ancestors are only expanded.
            ItemsControl parinte = arbore;
            foreach (var stramos in entitate.Stramosi)
            {
                var item = Gaseste(parinte, stramos);
                if (item == null) return;

                if (ReferenceEquals(stramos, entitate))
                {
                    if (!item.IsSelected) item.IsSelected = true;
                    item.BringIntoView();
                    return;
                }
                else
                {
                    // Expanding lets the child containers be generated, and that item becomes the
                    // container searched on the next level.
                    item.IsExpanded = true;
                    parinte = item;
                }
            }
        }

        // Caută recursiv în arborele vizual primul element de tipul dat
        // care îndeplinește condiția (sau primul, când condiția e null).
        private static T? CautaElement<T>(DependencyObject parinte, Func<T, bool>? conditie = null) where T : DependencyObject
        {
            // Pre-order walk: each child is tested before its descendants, so the first match in
            // visual order wins.
            for (int n = VisualTreeHelper.GetChildrenCount(parinte), i = 0; i < n; i++)
            {
                var copil = VisualTreeHelper.GetChild(parinte, i);
                if (copil is T gasit && (conditie == null || conditie(gasit))) return gasit;
                var adanc = CautaElement(copil, conditie);
                if (adanc != null) return adanc;
            }
            return null;
        }

        private void AduSectiuneaInVedere(EntitateVM tinta)
        {
            pagina.UpdateLayout();
            // Matches the element bound to the target whose Tag equals the value returned by
            // aSn().
            var container = CautaElement<FrameworkElement>(pagina, fe
                => Equals(fe.Tag, aSn()) && ReferenceEquals(fe.DataContext, tinta));
            // The rectangle is clipped to the viewport height, so for a section taller than the
            // view it is the top that comes into view. Example: a 900-high section with a 600-high
            // viewport requests the rectangle from 0 to 600.
            container?.BringIntoView(new Rect(0, 0, container.ActualWidth,
                Math.Min(container.ActualHeight, derulare.ViewportHeight)));
        }
        
        private void txtBtn_Click(object sender, RoutedEventArgs e) => plan.Incadreaza();

    }
}
