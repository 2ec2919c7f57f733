using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Microsoft.Win32;
using VelviLin.Core.FileTree;
using VelviLin.Core.PdfEditor;
using baa;

namespace VelviLin.Content
{
    /// <summary>
    /// Gazda comuna pentru editoarele cu fereastra proprie: suporta mai multe fisiere
    /// deschise simultan, listate in bara laterala si deschise prin click. O sesiune de
    /// comutare (Ctrl+Tab, cu Shift pentru ordine inversa) se incheie la eliberarea Ctrl
    /// sau la dezactivarea ferestrei, cand fila vizitata ultima ramane activa.
    /// </summary>
    public abstract class GazdaFile<TEditor> : UserControl where TEditor : FrameworkElement, IDocumentInFila
    {
        private readonly OptiuniGazda _optiuni;
        private readonly Button _btnRecente;
        private readonly Button _btnInchideTot;
        private readonly List<TEditor> _editoare = new();
        private TEditor? _activ;

        private const string GlifInchideTot = "\uE711";        // ChromeClose

        // Sesiunea curenta de comutare (null = nu se comuta).
        private List<TEditor>? _comutare;
        private int _pasComutare;
        private Window? _fereastra;

        protected CadruGazda Cadru { get; }
        protected FisiereRecente Recente { get; }
        public IReadOnlyList<TEditor> Editoare => _editoare;
        public TEditor? Activ => _activ;

        /// <summary>Lista de file sau descrierea uneia dintre ele s-a schimbat.</summary>
        public event System.Action? FileSchimbate;

        /// <summary>Caile complete de pe disc ale editoarelor cu modificari nesalvate.</summary>
        public virtual IEnumerable<string> CaiNesalvate =>
            _editoare.Where(d => d.IsModified).Select(CaleFila).OfType<string>().Where(Path.IsPathFullyQualified);

        protected GazdaFile(FisiereRecente recente, OptiuniGazda optiuni)
        {
            Recente = recente;
            _optiuni = optiuni;

            Cadru = new CadruGazda();
            Content = Cadru;

            SetResourceReference(BackgroundProperty, Tokens.BgRoot);
            AllowDrop = true;

            PreviewKeyDown += LaTastaApasata;
            Cadru.TextGol.Text = optiuni.TextGol;
            Cadru.TextGol.MaxWidth = optiuni.LatimeTextGol;

            Cadru.AdaugaButon(Glifuri.Deschide, CR.eb, optiuni.TooltipDeschide, DeschideCeruta);
            AdaugaButoane(Cadru);
            _btnRecente = Cadru.AdaugaButon(Glifuri.Recent, CR.cu, optiuni.TooltipRecente, ArataRecente, meniu: true);
            _btnInchideTot = Cadru.AdaugaButon(GlifInchideTot, CR.inchideTotTooltip, CR.un, InchideCeruta);

            Cadru.Bara.FilaAleasa += AlegeFila;
            Cadru.Bara.InchidereCeruta += InchideLaInchiderea;

            Loaded += LaInclusPagina;
            Unloaded += LaExclusPagina;

            ActualizeazaVederea();
        }

        #region API pentru descendenti

        /// <summary>Descrierea filei unui editor, afisata in bara laterala.</summary>
        protected abstract DescriereFila Descriere(TEditor editor);

        /// <summary>Deschide un fisier pe calea data.</summary>
        protected abstract void DeschideFisier(string cale);

        /// <summary>Butoanele proprii editorului, puse inainte de «Recente» (in ordinea data).</summary>
        protected virtual void AdaugaButoane(CadruGazda cadru) { }

        /// <summary>Continutul din <see cref="CadruGazda.PanouIncarcare"/> cat timp editorul e in lucru; null = gata, se afiseaza documentul.</summary>
        protected virtual string? TextIncarcare(TEditor editor) => null;

        /// <summary>Editorul a terminat incarcarea (implicit: nu mai are text de incarcare).</summary>
        protected virtual bool EsteIncarcat(TEditor editor) => TextIncarcare(editor) == null;

        /// <summary>Calea fisierului din fila; null = fila nu are fisier.</summary>
        protected virtual string? CaleFila(TEditor editor) => editor.CaleDocument;

        /// <summary>Curatarea dupa ce fila a fost deja scoasa din gazda.</summary>
        protected virtual void DupaInchidere(TEditor editor) { }

        /// <summary>Hook la schimbarea filei active, dupa ce vederea e reconstruita si focalizata.</summary>
        protected virtual void LaSchimbareaFileiActive() { }

        /// <summary>Adauga documentul deschis ca fila si il face activ.</summary>
        protected void AdaugaFila(TEditor editor)
        {
            // The handler captures this editor. ActualizeazaFila ignores it once the tab is gone,
            // so late events after a close do nothing.
            editor.StareSchimbata += () => ActualizeazaFila(editor);
            _editoare.Add(editor);
            Cadru.Bara.Adauga(editor, Descriere(editor));
            Activeaza(editor);
            FileSchimbate?.Invoke();
        }

        /// <summary>Fila deschisa pe fisierul dat (compara dupa cale completa), null daca nu e deschis.</summary>
        protected TEditor? GasesteDupaCale(string cale)
        {
            // The lookup compares against the full path case-insensitively, so relative or
            // differently cased input matches an open tab whose path is stored in full.
            string complet = Path.GetFullPath(cale);
            return _editoare.FirstOrDefault(d => string.Equals(CaleFila(d), complet, StringComparison.OrdinalIgnoreCase));
        }

        #endregion

        #region Comutarea filelor

        /// <summary>Activeaza o fila si incheie sesiunea de comutare.</summary>
        public void Activeaza(TEditor editor) => Activeaza(editor, incheieComutarea: true);

        /// <summary>Comutarea cu Ctrl+Tab continua sesiunea; orice alta activare o incheie.</summary>
        private void Activeaza(TEditor editor, bool incheieComutarea)
        {
            if (incheieComutarea) _comutare = null;
            _activ = editor;
            Cadru.Bara.Activeaza(editor, incheieComutarea);
            ActualizeazaVederea();
            LaSchimbareaFileiActive();
        }

        /// <summary>Inchide o fila dupa confirmarea editorului; intoarce false daca utilizatorul renunta.</summary>
        public bool Inchide(TEditor editor)
        {
            // A tab that is not in this host counts as closed, so InchideTot can move past it.
            if (!_editoare.Contains(editor)) return true;

            // A tab still loading is closed without asking, since it cannot have edits to lose.
            if (EsteIncarcat(editor))
            {
                // A modified editor is activated first so its save prompt appears over its own
                // content.
                if (editor.IsModified) Activeaza(editor);    // intrebarea pe fisier apare peste editorul editat
                if (!editor.ConfirmaInchiderea()) return false;
            }

            InchideFaraIntrebare(editor);
            return true;
        }

        /// <summary>
        /// Inchide toate filele din gazda, in ordinea din bara, cu intrebarile editorului;
        /// se opreste la primul refuz.
        /// </summary>
        public bool InchideTot() => InchideTot(Cadru.Bara.Documente.Cast<TEditor>().ToList());

        private bool InchideTot(IEnumerable<TEditor> iesit)
        {
            // Closing stops at the first refusal. Tabs before it stay closed and the rest stay
            // open.
            foreach (TEditor editor in iesit)
                if (!Inchide(editor)) return false;
            return true;
        }

        /// <summary>Scoate fila fara nicio intrebare.</summary>
        protected void InchideFaraIntrebare(TEditor editor)
        {
            int index = _editoare.IndexOf(editor);
            if (index < 0) return;

            // Closing any tab drops the switching session, because the frozen list could still
            // hold the removed editor.
            _comutare = null;
            // Only a fully loaded editor is released; one still loading is removed as it stands.
            if (EsteIncarcat(editor))
                editor.Elibereaza();

            _editoare.RemoveAt(index);
            Cadru.Bara.Elimina(editor);
            DupaInchidere(editor);

            // With no tabs left, the host still raises the active-tab hook, so subclasses see the
            // switch to null.
            if (_editoare.Count == 0)
            {
                _activ = null;
                ActualizeazaVederea();
                LaSchimbareaFileiActive();
            }
            else if (ReferenceEquals(editor, _activ) || _activ == null)
                Activeaza((TEditor)Cadru.Bara.Documente[0]);

            FileSchimbate?.Invoke();
        }

        public bool ConfirmaInchidereaTuturor()
        {
            // ToList copies the modified editors, because activating each one can raise events
            // while the loop runs. A refusal stops the loop and leaves that editor active.
            foreach (TEditor editor in _editoare.Where(d => d.IsModified).ToList())
            {
                Activeaza(editor);
                if (!editor.ConfirmaInchiderea()) return false;
            }
            return true;
        }

        /// <summary>Actualizeaza descrierea filei in bara (dupa modificari) si anunta schimbarea.</summary>
        protected void ActualizeazaFila(TEditor editor)
        {
            // Events from a closed editor can still arrive, and these must not recreate its
            // sidebar entry.
            if (!_editoare.Contains(editor))
                return;
            Cadru.Bara.Actualizeaza(editor, Descriere(editor));
            FileSchimbate?.Invoke();
        }

        protected void ActualizeazaVederea()
        {
            Cadru.TextGol.Visibility = _editoare.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
            _btnInchideTot.IsEnabled = _editoare.Count > 0;

            if (_activ == null)
            {
                Cadru.Continut.Content = null;
                Cadru.PanouIncarcare.Visibility = Visibility.Collapsed;
                return;
            }

            // An editor that is still loading shows the loading panel instead of its content.
            // ActualizeazaVederea must be called again once loading ends.
            string? inLucru = TextIncarcare(_activ);
            if (inLucru != null)
            {
                Cadru.Continut.Content = null;
                Cadru.TextIncarcare.Text = inLucru;
                Cadru.PanouIncarcare.Visibility = Visibility.Visible;
                return;
            }

            Cadru.PanouIncarcare.Visibility = Visibility.Collapsed;
            // Content is only reassigned when the editor changes, so the visual tree is not
            // detached and rebuilt needlessly.
            if (!ReferenceEquals(Cadru.Continut.Content, _activ))
                Cadru.Continut.Content = _activ;

            // Pune focusul in editorul activ, daca focusul nu trebuie pastrat unde e.
            if (!FocusPastrat.EsteInZona())
                _activ.Focus();
        }

        public void FocalizeazaDocumentul()
        {
            if (_activ != null && ReferenceEquals(Cadru.Continut.Content, _activ))
                _activ.Focus();
        }

        #endregion

        #region Fisiere recente

        /// <summary>
        /// Un fisier sau un director a fost mutat: editoarele deschise sub calea veche trec
        /// pe calea noua, iar lista de fisiere recente e actualizata. Intoarce cate editoare
        /// au fost mutate.
        /// </summary>
        public int FisierMutat(string vechi, string nou)
        {
            int mutate = 0;
            // ToList copies the list, because moving and updating an editor raises events that
            // could change it during the loop. Tabs without a full path, such as unsaved new
            // documents, are never moved.
            foreach (TEditor editor in _editoare.ToList())
            {
                string? cale = CaleFila(editor);
                if (cale == null || !Path.IsPathFullyQualified(cale)) continue;

                string? noua = FileTreeService.MapMovedPath(cale, vechi, nou);
                if (noua == null) continue;

                MutaEditorul(editor, noua);
                ActualizeazaFila(editor);
                mutate++;
            }
            // Recent files are updated even when no open tab was affected.
            Recente.Muta(vechi, nou);
            return mutate;
        }

        /// <summary>Indruma editorul la fisierul mutat.</summary>
        protected virtual void MutaEditorul(TEditor editor, string caleNoua) => editor.FisierMutat(caleNoua);

        /// <summary>Filele deschise pe una din caile date sau sub ele.</summary>
        public IReadOnlyList<TEditor> EditoareIn(IEnumerable<string> cai)
        {
            List<string> lista = cai.ToList();
            return _editoare.Where(d =>
            {
                string? cale = CaleFila(d);
                return cale != null && Path.IsPathFullyQualified(cale)
                    && lista.Any(c => FileTreeService.IsSameOrInside(cale, c));
            }).ToList();
        }

        /// <summary>Inchide tacit editoarele deschise pe fisierele sterse si scoate caile sterse din lista de recente.</summary>
        public int FisiereSterse(IReadOnlyCollection<string> cai)
        {
            int inchise = 0;
            foreach (TEditor editor in EditoareIn(cai))
            {
                // Only tabs whose file is really gone are closed. A path reported as deleted that
                // exists again keeps its tab.
                if (!File.Exists(CaleFila(editor)))
                {
                    InchideFaraIntrebare(editor);
                    inchise++;
                }
            }
            Recente.EliminaSterse(cai);
            return inchise;
        }

        /// <summary>Titlul filei, acelasi ca in bara laterala.</summary>
        public string? TitluFila(TEditor editor) => Descriere(editor).Titlu;

        #endregion

        #region Deschidere, recente, taste

        private void DeschideCeruta()
        {
            // The dialog starts in the folder of the active file, or in the default folder when
            // there is no active file or it has no path.
            string? dirInitial = _activ != null && CaleFila(_activ) is { } caleActiva ? Path.GetDirectoryName(caleActiva) : null;

            OpenFileDialog dialog = new()
            {
                Title = _optiuni.TitluDialog,
                Filter = _optiuni.FiltruDialog,
                Multiselect = true,
                InitialDirectory = dirInitial
            };
            if (dialog.ShowDialog(Window.GetWindow(this)) != true) return;
            foreach (string cale in dialog.FileNames) DeschideFisier(cale);
        }

        private void ArataRecente()
        {
            ContextMenu meniu = new()
            {
                PlacementTarget = _btnRecente,
                Placement = PlacementMode.Bottom
            };

            List<string> recente = Recente.Lista();
            foreach (string cale in recente)
            {
                // Missing files stay listed but are disabled, and their tooltip carries an extra
                // marker.
                bool exista = File.Exists(cale);
                MenuItem element = new()
                {
                    Header = Path.GetFileName(cale),
                    ToolTip = exista ? cale : cale + CR.al,
                    IsEnabled = exista,
                    IsChecked = _optiuni.BifeazaRecenteleDeschise && GasesteDupaCale(cale) != null
                };
                // The lambda captures this loop's own cale, so each item opens its own file.
                element.Click += (_, _) => DeschideFisier(cale);
                meniu.Items.Add(element);
            }

            if (recente.Count == 0)
            {
                meniu.Items.Add(new MenuItem { Header = _optiuni.TextFaraRecente, IsEnabled = false });
            }
            else
            {
                meniu.Items.Add(new Separator());
                MenuItem stergeTot = new() { Header = CR.cv };
                stergeTot.Click += StergeRecente;
                meniu.Items.Add(stergeTot);
            }

            meniu.IsOpen = true;
        }

        private void LaTastaApasata(object sender, KeyEventArgs e)
        {
            ModifierKeys taste = Keyboard.Modifiers;
            if (e.Key == Key.O && taste == ModifierKeys.Control)
            {
                DeschideCeruta();
                e.Handled = true;
            }
            else if ((e.Key == Key.W || e.Key == Key.F4) && taste == ModifierKeys.Control && _activ != null)
            {
                Inchide(_activ);
                e.Handled = true;
            }
            else if (e.Key == Key.Tab && (taste & ModifierKeys.Control) != 0 && _activ != null && _editoare.Count > 1)
            {
                // The snapshot of sidebar order is taken on the first Tab of a session. Later
                // presses walk this frozen list, so activations during the session cannot reorder
                // it. Step 0 is the first tab in the sidebar, so the first Tab goes to index 1.
                if (_comutare == null)
                {
                    _comutare = Cadru.Bara.Documente.Cast<TEditor>().ToList();
                    _pasComutare = 0;
                }

                int pas = (taste & ModifierKeys.Shift) != 0 ? -1 : 1;
                // Adding Count before the modulo keeps the index non-negative when stepping back.
                // With 3 tabs, Shift from step 0 gives (0 - 1 + 3) % 3 = 2, the last tab, not -1.
                _pasComutare = (_pasComutare + pas + _comutare.Count) % _comutare.Count;
                // Passing false keeps the session alive, and the sidebar is told this activation
                // is provisional. Only IncheieComutarea confirms the final choice to the sidebar.
                Activeaza(_comutare[_pasComutare], incheieComutarea: false);
                e.Handled = true;
            }
        }

        private void LaTastaEliberata(object sender, KeyEventArgs e)
        {
            if (e.Key is Key.LeftCtrl or Key.RightCtrl)
                IncheieComutarea();
        }

        private void LaDezactivare(object? sender, EventArgs e) => IncheieComutarea();

        /// <summary>Sesiunea de comutare se incheie: fila activa ramane cea aleasa in bara.</summary>
        private void IncheieComutarea()
        {
            // Without an active session there is nothing to confirm in the sidebar.
            if (_comutare == null) return;
            _comutare = null;
            if (_activ != null)
                Cadru.Bara.Activeaza(_activ, true);
        }

        /// <summary>Dezleaga evenimentele de la fereastra gazda.</summary>
        private void DezleagaFereastra()
        {
            if (_fereastra == null) return;
            _fereastra.PreviewKeyUp -= LaTastaEliberata;
            _fereastra.Deactivated -= LaDezactivare;
            _fereastra = null;
        }

        private void DeschideCeruta(object sender, RoutedEventArgs e) => DeschideCeruta();
        private void ArataRecente(object sender, RoutedEventArgs e) => ArataRecente();
        private void InchideCeruta(object sender, RoutedEventArgs e) => InchideTot();
        private void AlegeFila(object d) => Activeaza((TEditor)d);
        private void InchideLaInchiderea(IReadOnlyList<object> d) => InchideTot(d.Cast<TEditor>());

        private void LaInclusPagina(object sender, RoutedEventArgs e)
        {
            // Loaded can fire again after a reparent. Detaching first avoids hooking a window
            // twice or keeping a stale one.
            DezleagaFereastra();
            _fereastra = Window.GetWindow(this);
            // Outside a window there is no key-up or deactivation source, so a session can only
            // end through another activation.
            if (_fereastra == null) return;
            _fereastra.PreviewKeyUp += LaTastaEliberata;
            _fereastra.Deactivated += LaDezactivare;
        }
        private void LaExclusPagina(object sender, RoutedEventArgs e)
        {
            IncheieComutarea();
            DezleagaFereastra();
        }
        private void StergeRecente(object sender, RoutedEventArgs e)
        {
            // Entries are removed one by one from the returned list. This assumes Lista returns a
            // copy that removal does not change.
            foreach (string cale in Recente.Lista())
                Recente.Elimina(cale);
        }
        #endregion
    }
}
