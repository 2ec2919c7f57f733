/*
 * Part of a WPF rule editor control: it lists the sector's rule files, runs a simulation of rule
 * sets against a loaded document, and shows, checks and applies the raw XML of the open file. The
 * constructor sets up a debounce timer, the tree, the grouped file list and the action combo, then
 * loads files and test documents and opens the active or first file. Several methods raise _fara
 * around changes they make in code, so handlers that check it, such as TxtXml_TextChanged, skip
 * them. Unsaved changes are offered for saving on unload and on window closing, but only when
 * _modificat and _modificabil are both true.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Threading;
using System.Xml.Linq;
using RuleEngine;
using VelviLin.Content.Reguli;
using VelviLin.Helpers;
using Window = System.Windows.Window;

namespace VelviLin.Content
{
    /// <summary>
    /// Editorul de reguli: fișierele de reguli ale sectorului, arborele regulilor, XML-ul brut și testul pe un document.
    /// </summary>
    public partial class RuleEditorView : System.Windows.Controls.UserControl, IComponentConnector, IStyleConnector
    {
        #region Arbore → vedere

        /// <summary>
        /// Root nodes shown by the arbore tree; the constructor binds it as the ItemsSource.
        /// </summary>
        private readonly ObservableCollection<NodRegulaVM> _noduri = new ObservableCollection<NodRegulaVM>();
        /// <summary>
        /// Keyed by reference identity, so two rule nodes that compare equal by value still get
        /// separate view models.
        /// </summary>
        private readonly Dictionary<NodRegula, NodRegulaVM> _vmDupaNod = new Dictionary<NodRegula, NodRegulaVM>(ReferenceEqualityComparer.Instance);
        /// <summary>
        /// Also keyed by reference identity rather than value equality.
        /// </summary>
        private readonly HashSet<NodRegula> _restranse = new HashSet<NodRegula>(ReferenceEqualityComparer.Instance);

        private readonly System.Collections.Generic.List<EditorValoare> _argumenteActiune = new List<EditorValoare>();
        #endregion

        #region Stânga: fișierele

        /// <summary>
        /// Backing list for listaFisiere, shown through a grouped default collection view;
        /// ReincarcaFisiere clears and refills it.
        /// </summary>
        private readonly ObservableCollection<FisierReguliVM> _fisiere = new ObservableCollection<FisierReguliVM>();

        /// <summary>Fișierele externe adăugate în această sesiune.</summary>
        private readonly System.Collections.Generic.List<string> _externe = new List<string>();

        private readonly System.Collections.Generic.List<MementoRegula> _anulare = new List<MementoRegula>();
        private readonly System.Collections.Generic.List<MementoRegula> _refacere = new List<MementoRegula>();

        private List<RuleEngine.ProblemaRegula> _probleme = new List<RuleEngine.ProblemaRegula>();

        /// <summary>
        /// Order matters: the sector folder is read first, because every loading step after the
        /// no-sector check needs it.
        /// </summary>
        public RuleEditorView()
        {
            InitializeComponent();
            _folderSector = CitesteFolderSector();
            // Ticks every 300 ms once started; Unloaded stops it.
            _temporizator = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(300) };
            _temporizator.Tick += Temporizator_Tick;
            this.arbore.ItemsSource = _noduri;
            // Selected is a routed event, so one handler on the tree scrolls any selected item
            // into view, including items selected from code.
            this.arbore.AddHandler(TreeViewItem.SelectedEvent, new RoutedEventHandler((sender, e) => (e.OriginalSource as TreeViewItem)?.BringIntoView()));
            ICollectionView vedereFisiere = CollectionViewSource.GetDefaultView(_fisiere);
            // Files are grouped by the property whose name baa.cal.aSX() returns.
            vedereFisiere.GroupDescriptions.Add(new PropertyGroupDescription(baa.cal.aSX()));
            this.listaFisiere.ItemsSource = vedereFisiere;
            // Only catalog variants with EsteActiune set are offered, sorted by Ordine.
            this.cmbActiune.ItemsSource = RuleEngine.CatalogReguli.Variante(varianta => varianta.EsteActiune).OrderBy(varianta => varianta.Ordine).ToList();
            // Without a usable sector folder, only the no-sector panel is shown; no files, test
            // documents or initial file are loaded.
            if (_folderSector == null)
            {
                this.pnlFaraSector.Visibility = System.Windows.Visibility.Visible;
                return;
            }
            this.ReincarcaFisiere();
            this.ReincarcaDocumenteTest();
            // Prefers the first active file, else the first file of any kind; an empty list falls
            // through to PierdeFisierul.
            FisierReguliVM initial = _fisiere.FirstOrDefault(fisier => fisier.Activ) ?? _fisiere.FirstOrDefault();
            if (initial != null)
            {
                // The selection is made with _fara raised so it counts as a change made in code,
                // and the file is then opened explicitly by DeschideDocument.
                _fara = true;
                this.listaFisiere.SelectedItem = initial;
                _fara = false;
                DeschideDocument(initial);
                return;
            }
            PierdeFisierul();
        }

        /// <summary>
        /// Returns the configured districtPath with trailing slashes and backslashes removed, e.g.
        /// "D:\\Sector\\" becomes "D:\\Sector"; null when it is missing, blank, not an existing
        /// directory, or reading the config throws.
        /// </summary>
        private static string CitesteFolderSector()
        {
            try
            {
                string cale;
                cale = ConfigLoader.Config.districtPath?.TrimEnd(new char[]{
                    '/',
                    '\\'
                });
                if (string.IsNullOrWhiteSpace(cale)||System.IO.Directory.Exists(cale)==false)
                {
                    return null;
                }

                return cale;
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Subscribes to the host window's Closing on each load; Unloaded unsubscribes, so repeated
        /// load and unload cycles never leave two subscriptions.
        /// </summary>
        private void RuleEditorView_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            this._fereastra = System.Windows.Window.GetWindow(this);
            if (this._fereastra != null)
            {
                this._fereastra.Closing+=Fereastra_Closing;
            }
        }

        private void RuleEditorView_Unloaded(object sender, System.Windows.RoutedEventArgs e)
        {
            if (this._fereastra!=null)
            {
                this._fereastra.Closing-=Fereastra_Closing;
            }
            this._temporizator.Stop();
            // At unload the choice is only Yes or No: unloading cannot be cancelled, and the
            // result of SalveazaFisierul is not checked.
            if (this._modificat&&this._modificabil)
            {
                if (System.Windows.MessageBox.Show(owner: System.Windows.Application.Current.MainWindow, messageBoxText: "Modificările din „"+this._fisierVM?.Nume+"” nu au fost salvate și se vor pierde.\n\nSalvezi acum?", caption: baa.cal.aRQ(), button: MessageBoxButton.YesNo, icon: MessageBoxImage.Question)==MessageBoxResult.Yes)
                {
                    this.SalveazaFisierul();
                }
            }
        }

        /// <summary>
        /// Closing asks only when the file is both modified and modifiable.
        /// </summary>
        private void Fereastra_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (this._modificat==false)
            {
                return;
            }
            if (this._modificabil==false)
            {
                return;
            }
            MessageBoxResult raspuns = System.Windows.MessageBox.Show(owner: this._fereastra, messageBoxText: "Modificările din „"+this._fisierVM?.Nume+"” nu au fost salvate și se vor pierde.\n\nSalvezi acum?", caption: baa.cal.aRQ(), button: MessageBoxButton.YesNoCancel, icon: MessageBoxImage.Question);
            // Cancel, or Yes followed by a failed save, keeps the window open so no edits are
            // lost.
            if (raspuns==MessageBoxResult.Cancel||(raspuns==MessageBoxResult.Yes && SalveazaFisierul() == false))
            {
                e.Cancel = true;
                return;
            }
            if (raspuns == MessageBoxResult.No)
            {
                // No discards the edits by clearing the modified state through SeteazaModificat.
                this.SeteazaModificat(false);
            }
        }

        /// <summary>
        /// Builds a case-insensitive identity from location and path, falling back to the name when
        /// Cale is null; e.g. Loc X with Cale "a\\r.xml" gives "X#A\\R.XML". Returns null for a
        /// null file.
        /// </summary>
        private static string CheieFisier(VelviLin.Content.Reguli.FisierReguliVM fisier)
        {
            if (fisier != null)
            {
                return $"{fisier.Loc}#{fisier.Cale??fisier.Nume}".ToUpperInvariant();
            }
            return null;
        }

        /// <summary>
        /// Rebuilds the file list from disk and reselects the file with key cheieAleasa, or the
        /// current file's key when none is given.
        /// </summary>
        private void ReincarcaFisiere(string cheieAleasa = null)
        {
            if (_folderSector == null)
            {
                return;
            }
            string cheie = cheieAleasa ?? CheieFisier(this._fisierVM);
            System.Collections.Generic.List<RuleEngine.SetReguli> toate = RuleEngine.SeturiReguli.Listeaza(_folderSector, RuleEngine.RuleDocsStore.Instance.ruleDocs, true);
            System.Collections.Generic.List<RuleEngine.SetReguli> plan = RuleEngine.SeturiReguli.Plan(toate);
            // _fara is reset in finally, so a failure while rebuilding cannot leave selection
            // changes ignored.
            this._fara = true;
            try
            {
                this._fisiere.Clear();
                FisierReguliVM vm;
                foreach (RuleEngine.SetReguli set in toate)
                {
                    vm = this.CreeazaFisierVM(set, toate, plan);
                    this._fisiere.Add(item: vm);
                }

                // Null paths are dropped first; each remaining external file gets a view model
                // with no set, only its path.
                _externe.RemoveAll(match: cale => cale == null);
                foreach (string caleExterna in _externe)
                {
                    FisierReguliVM fisierReguliVM = new FisierReguliVM(null, caleExterna)
                    {
                        Detalii = baa.cal.aSZ(),
                        Insigne = new[]
                        {
                            new InsignaReguli(
                                baa.cal.aSz(),
                                CuloareInsigna.Neutru,
                                baa.cal.asA())
                        }
                    };
                    this._fisiere.Add(item: fisierReguliVM);
                }

                // Shows the run order numbered from 1, e.g. "  1. Name"; an empty plan shows a
                // single placeholder line.
                this.lstOrdine.ItemsSource = ((plan.Count != 0) ? plan.Select((set, i) => "  " + (i + 1) + ". " + set.Nume).ToList() : new List<string> { baa.cal.asa() });
                FisierReguliVM gasit = this._fisiere.FirstOrDefault(fisier => CheieFisier(fisier) == cheie);

                // When no file has the key, the selection becomes null.
                this.listaFisiere.SelectedItem = gasit;
                // Clear discarded the old view models, so when the reselected entry is the open
                // file the new one replaces _fisierVM and takes over its modified flag.
                if (gasit != null && this._fisierVM != null && CheieFisier(this._fisierVM) == cheie)
                {
                    this._fisierVM = gasit;
                    gasit.Modificat = this._modificat;
                }
            }
            finally
            {
                this._fara = false;
            }
            // Copying needs a set with content; external files have no set, so the button stays
            // disabled for them.
            this.btnCopiazaFisier.IsEnabled = ((this._fisierVM?.Set?.Continut) != null);
        }

        private FisierReguliVM CreeazaFisierVM(RuleEngine.SetReguli set, System.Collections.Generic.List<RuleEngine.SetReguli> toate, System.Collections.Generic.List<RuleEngine.SetReguli> plan)
        {
            FisierReguliVM vm = new FisierReguliVM(set, null);
            vm.PuneActiv(set.Activ);
            List<string> detalii = new List<string>();
            // The rule count appears only when the set was read without error; a count of exactly
            // 1 uses a separate singular text.
            if (set.EroareCitire == null)
            {
                detalii.Add(item: ((set.NumarReguli != 1) ? ($"{set.NumarReguli} reguli") : baa.cal.asb()));
            }
            int pozitie = plan.IndexOf(item: set);
            // IndexOf gives -1 for sets outside the plan, 0 for the first, and otherwise the text
            // uses index plus one: index 2 gives "rulează al 3-lea".
            detalii.Add((pozitie >= 0) ? ((pozitie != 0) ? $"rulează al {pozitie + 1}-lea" : baa.cal.asD()) : baa.cal.aSz());
            vm.Detalii = string.Join(baa.cal.gj(), detalii);
            vm.Insigne = ConstruiesteInsigne(set, toate);
            vm.ActivSchimbat += AplicaActivSet;
            return vm;
        }
        #endregion

        #region Simulare (testul pe document)

        private void TabInspector_SelectionChanged(
            object sender,
            System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // SelectionChanged bubbles up from combos and lists inside the tabs, so only changes
            // raised by tabInspector itself, landing on the test tab, refresh the documents.
            if (ReferenceEquals(e.OriginalSource, tabInspector)&& ReferenceEquals(tabInspector.SelectedItem, tabTest))
            {
                this.ReincarcaDocumenteTest();
            }
        }

        /// <summary>
        /// Rebuilds the test document list sorted by ID, keeping the previous choice by Id when it
        /// still exists, else taking the first.
        /// </summary>
        private void ReincarcaDocumenteTest()
        {
            int? ales = (this.cmbDocumentTest.SelectedItem as VelviLin.Content.Reguli.DocumentTestVM)?.Id;
            // An uninitialized manager, a null list or an empty list all yield no documents.
            List<DocumentTestVM> documente = ((!DocumentManager.CGDocManager.IsInitialized||DocumentManager.CGDocManager.Instance.xmlDocList==null||DocumentManager.CGDocManager.Instance.xmlDocList.Count==0)
                    ? new  List<VelviLin.Content.Reguli.DocumentTestVM>()
                    : DocumentManager.CGDocManager.Instance.xmlDocList.Values.OrderBy(document => document.ID)
                        .Select(document => new VelviLin.Content.Reguli.DocumentTestVM(document.ID, EtichetaDocument(document)))
                        .ToList());
            this.cmbDocumentTest.ItemsSource = documente;
            this.cmbDocumentTest.SelectedItem = documente.FirstOrDefault(document => document.Id == ales) ?? documente.FirstOrDefault();
            this.cmbDocumentTest.IsEnabled = documente.Count > 0;
            if (documente.Count == 0)
            {
                this.cmbDocumentTest.Text = "DocumentManager n-a încărcat niciun document — deschide un sector.";
            }
            // Running needs an open parsed file and at least one document.
            this.btnRuleazaTest.IsEnabled = (this._fisier!=null && documente.Count > 0);
        }

        /// <summary>
        /// Label is "#" plus the ID, followed by the trimmed NrDosar and IeEfectiv when they are
        /// not blank, each after its own separator; ID 12 with neither gives "#12".
        /// </summary>
        private static string EtichetaDocument(DocumentManager.CGXmlDoc cgXmlDoc)
        {
            string text = $"#{cgXmlDoc.ID}";
            if (!string.IsNullOrWhiteSpace(cgXmlDoc.NrDosar))
            {
                text = text + baa.cal.aPc() + cgXmlDoc.NrDosar.Trim();
            }
            if (!string.IsNullOrWhiteSpace( cgXmlDoc.IeEfectiv))
            {
                text = text + baa.cal.aSp() + cgXmlDoc.IeEfectiv.Trim();
            }
            return text;
        }

        private DocumentManager.CGXmlDoc DocumentTestAles()
        {
            if (!DocumentManager.CGDocManager.IsInitialized||
                DocumentManager.CGDocManager.Instance.xmlDocList == null)
            {
                return null;
            }

            int? id = (cmbDocumentTest.SelectedItem as DocumentTestVM)?.Id;
            // With no item selected, the first run of digits in the combo text is used: "abc 42x7"
            // gives 42. No digits, or a number too large for int, makes TryParse fail and leaves
            // id empty.
            if (!id.HasValue)
            {
                if (int.TryParse(new string(
                        ((cmbDocumentTest.Text??baa.cal.v()).SkipWhile(caracter => !char.IsDigit(caracter)).TakeWhile(char.IsDigit).ToArray())),
                        out int numar))
                {
                    id = numar;
                }
            }
            // An id absent from xmlDocList also yields null.
            return (id.HasValue && DocumentManager.CGDocManager.Instance.xmlDocList.TryGetValue(key: id.GetValueOrDefault(), value: out var cg)) ? cg : null;
        }

        private void BtnRuleazaTest_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Both the parsed file and its view model are needed: the first supplies the rules,
            // the second the set's name.
            if (this._fisier == null||this._fisierVM == null)
            {
                return;
            }
            DocumentManager.CGXmlDoc cgXmlDoc = DocumentTestAles();
            if (cgXmlDoc == null)
            {
                System.Windows.MessageBox.Show(owner: System.Windows.Window.GetWindow(this), messageBoxText: baa.cal.aSQ(), caption: baa.cal.aRQ(), button: MessageBoxButton.OK, icon: MessageBoxImage.Information);
                return;
            }
            System.Collections.Generic.List<(string, System.Xml.Linq.XDocument)> seturi = new List<(string, System.Xml.Linq.XDocument)>();
            System.Collections.Generic.List<string> note = new List<string>();
            // File mode runs only the in-memory file, serialized now, so unsaved edits are tested.
            if (this.rbTestFisier.IsChecked.GetValueOrDefault())
            {
                seturi.Add(item: (_fisierVM.Nume, _fisier.CatreDocument()));
            }
            else
            {
                // Plan mode runs every set in plan order, replacing the set for which EsteDocument
                // is true with the in-memory file; if none matches, a note records it.
                bool inclus = false;
                System.Collections.Generic.List<SetReguli> plan = RuleEngine.SeturiReguli.Plan(RuleEngine.SeturiReguli.Listeaza(this._folderSector, RuleEngine.RuleDocsStore.Instance.ruleDocs, false));
                foreach (SetReguli current in plan)
                {
                    if (this.EsteDocument(current))
                    {
                        seturi.Add(item: (current.Nume, _fisier.CatreDocument()));
                        inclus = true;
                        continue;
                    }
                    seturi.Add(item: (current.Nume, current.Continut));
                }
                if (!inclus)
                {
                    note.Add(baa.cal.aSq());
                }
            }

            RuleEngine.RezultatSimulare rezultat;
            // A failing simulation is reported in a message box and the previous result stays
            // displayed.
            try
            {
                rezultat = RuleEngine.SimulareReguli.Ruleaza(cgXmlDoc, seturi);
            }
            catch (System.Exception ex)
            {
                System.Windows.MessageBox.Show(owner: System.Windows.Window.GetWindow(this), messageBoxText: baa.cal.aSR() + ex.Message, caption: baa.cal.aRQ(), button: MessageBoxButton.OK, icon: MessageBoxImage.Error);
                return;
            }
            // Notes from this method come before the engine's own notes.
            rezultat.Note.InsertRange(0, note);
            this.AfiseazaRezultatTest(cgXmlDoc, rezultat);
        }

        /// <summary>
        /// Fills the result panel: counts error and warning messages and builds a one-line summary;
        /// the error and warning detail is left empty when there are no messages.
        /// </summary>
        private void AfiseazaRezultatTest(DocumentManager.CGXmlDoc document, RuleEngine.RezultatSimulare rezultat)
        {
            System.Collections.Generic.List<MesajTestVM> mesaje =
                rezultat.Mesaje.Select(mesaj => this.CreeazaMesajTestVM(mesaj))
                    .ToList();
            int erori = mesaje.Count(mesaj => mesaj.EsteEroare);
            int avertismente = mesaje.Count(mesaj => mesaj.EsteAvertisment);
            string detaliiMesaje = (mesaje.Count <= 0)
                ? baa.cal.v()
                : $"{baa.cal.dS()}{Plurale(erori, baa.cal.aLI(), baa.cal.aSS())}{baa.cal.aQ()}{Plurale(avertismente, baa.cal.aLi(), baa.cal.aSs())}{baa.cal.aq()}";
            this.txtRezumatTest.Text = EtichetaDocument(document) + baa.cal.df() + Plurale(mesaje.Count, baa.cal.aSN(), baa.cal.aSr()) + detaliiMesaje + baa.cal.gj() + Plurale(rezultat.Schimbari.Count, baa.cal.aST(), baa.cal.aSt()) + baa.cal.az();
            this.lstMesajeTest.ItemsSource= mesaje;
            // Each empty list is replaced by its own placeholder text, and the notes panel appears
            // only when there are notes.
            this.txtFaraMesajeTest.Visibility = ((mesaje.Count==0)? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed);
            this.lstSchimbariTest.ItemsSource= rezultat.Schimbari;
            this.txtFaraSchimbariTest.Visibility = ((rezultat.Schimbari.Count==0)?System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed);
            this.lstNoteTest.ItemsSource= rezultat.Note;
            this.pnlNoteTest.Visibility = ((rezultat.Note.Count > 0)? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed);
            this.pnlRezultatTest.Visibility= System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// The hyperlink's Tag carries the message; only messages whose Regula is a tree node view
        /// model jump to that node and the rule tab.
        /// </summary>
        private void MesajTest_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            MesajTestVM mesaj = (sender as System.Windows.Documents.Hyperlink)?.Tag as MesajTestVM;
            if ((mesaj != null) && (mesaj.Regula is NodRegulaVM nodRegulaVM))
            {
                this.SelecteazaTraseul(null, nodRegulaVM.Nod);
                this.tabInspector.SelectedItem = this.tabRegula;
            }
        }

        private void ListaProbleme_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.DeschideProblemaSelectata();
        }

        private void ListaProbleme_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
            {
                this.DeschideProblemaSelectata();
                // Marked handled so Enter does not travel further once it has opened the problem.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Shared by double click and Enter: selects the problem's node in the tree and shows the
        /// rule tab; problems without a tree node are ignored.
        /// </summary>
        private void DeschideProblemaSelectata()
        {
            if (!(this.listaProbleme.SelectedItem is VelviLin.Content.Reguli.ProblemaVM problemaVM))
            {
                return ;
            }

            if (!(problemaVM.Nod is NodRegulaVM nod)) return;

            this.SelecteazaTraseul(null, nod.Nod);
            this.tabInspector.SelectedItem = this.tabRegula;
        }

        #endregion

        #region XML (pentru tehnici)

        /// <summary>
        /// Reafișează tabul „XML” plecând fie de la arborele actual, fie de la conținutul brut citit de pe disc.
        /// </summary>
        private void ReafiseazaXml(bool fortat = false)
        {
            // Text the user has edited but not applied is kept unless a refresh is forced.
            if (this._xmlEditat && !fortat)
            {
                return;
            }
            string text;
            // Prefers the parsed file serialized back to text; without one, the raw disk text is
            // shown when PoateReparaXml allows it and the file exists, else nothing.
            if (this._fisier != null)
            {
                text = this._fisier.CatreText();
            }
            else
            {
                if (this.PoateReparaXml && System.IO.File.Exists(this._fisierVM.Cale))
                {
                    text = RuleEditorView.CitesteTextBrut(this._fisierVM.Cale);
                }
                else
                {
                    text = "";
                }
            }
            // _fara keeps TxtXml_TextChanged from treating this text as a user edit and setting
            // _xmlEditat.
            this._fara = true;
            this.txtXml.Text = text;
            this._fara = false;
            this._xmlEditat = false;
            this.txtEroareXml.Text = "";
            this.ActualizeazaButoane();
        }

        /// <summary>
        /// Read errors become text in the editor instead of an exception, framed by two baa.cal
        /// texts.
        /// </summary>
        private static string CitesteTextBrut(string cale)
        {
            try
            {
                return System.IO.File.ReadAllText(cale);
            }
            catch (System.Exception ex)
            {
                return baa.cal.aSU() + ex.Message + baa.cal.Ew();
            }
        }

        private void TxtXml_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // Changes made in code are skipped, as are read-only files that cannot be repaired.
            if (this._fara||(!this._modificabil&&!this.PoateReparaXml))
            {
                return;
            }
            this._xmlEditat=true;
            try
            {
                // Parsed only to validate; the result is discarded and the error line shows line,
                // position and message.
                System.Xml.Linq.XDocument _ = System.Xml.Linq.XDocument.Parse(this.txtXml.Text);
                this.txtEroareXml.Text = baa.cal.aSu();
                this.txtEroareXml.SetResourceReference(System.Windows.Controls.TextBlock.ForegroundProperty, baa.cal.St());
            }
            catch (System.Xml.XmlException ex)
            {
                this.txtEroareXml.Text = $"{baa.cal.akn()}{ex.LineNumber}{baa.cal.aSV()}{ex.LinePosition}{baa.cal.df()}{ex.Message}";
                this.txtEroareXml.SetResourceReference(System.Windows.Controls.TextBlock.ForegroundProperty, baa.cal.wZ());
            }
            this.ActualizeazaButoane();
        }

        private void BtnAplicaXml_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.AplicaXml();
        }

        /// <summary>
        /// Parses the editor text into a rule file and makes it current; returns false and leaves
        /// the model untouched when parsing fails.
        /// </summary>
        private bool AplicaXml()
        {
            RuleEngine.FisierReguli rezultat;
            try
            {
                rezultat = RuleEngine.FisierReguli.DinText(this.txtXml.Text);
            }
            catch (System.Exception ex) when (ex is System.Xml.XmlException or System.IO.InvalidDataException)
            {
                // XML errors show line and position; invalid-data errors show only their message,
                // and the XML tab is brought forward.
                this.txtEroareXml.Text = ((ex is System.Xml.XmlException ex2) ? $"{baa.cal.akn()}{ex2.LineNumber}{baa.cal.aSV()}{ex2.LinePosition}{baa.cal.df()}{ex2.Message}" : ex.Message);
                this.txtEroareXml.SetResourceReference(System.Windows.Controls.TextBlock.ForegroundProperty, baa.cal.wZ());
                this.tabInspector.SelectedItem = this.tabXml;
                return false;
            }
            if (this._fisier != null)
            {
                // A memento is taken only when there was a previous file to go back to.
                this.MementoPentruSchimbarea(null);
            }
            // Repair path: a file that could not be read becomes editable, and its disk timestamp
            // is recorded, or null when the file is gone.
            if (this.PoateReparaXml)
            {
                this._eroareFisier = null;
                this._modificabil = true;
                if (!System.IO.File.Exists(this._fisierVM.Cale))
                {
                    this._dataPeDisc = null;
                }
                else
                {
                    this._dataPeDisc = System.IO.File.GetLastWriteTimeUtc(this._fisierVM.Cale);
                }
                this.ConstruiesteBenzi();
            }
            this._fisier = rezultat;
            this._xmlEditat = false;
            // The tree is rebuilt from the new file while trying to keep the path of the
            // previously selected node.
            this.ConstruiesteArbore(false, TraseulNodului(this._selectat));
            this.TrateazaModificareaSursei();
            // The forced refresh replaces the user's text with the serialized form of what was
            // actually applied.
            this.ReafiseazaXml(true);
            VelviLin.Helpers.MessageManager.SendStatus(baa.cal.aSv(), System.Windows.Media.Brushes.LimeGreen);
            return true;
        }

        private void BtnCopiazaXml_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Clipboard access can throw when another process holds the clipboard; failure is
            // reported in an orange status line.
            try
            {
                System.Windows.Clipboard.SetText(text: this.txtXml.Text??baa.cal.v());
                VelviLin.Helpers.MessageManager.SendStatus(baa.cal.aSW(), System.Windows.Media.Brushes.LimeGreen);
            }
            catch (System.Exception ex)
            {
                VelviLin.Helpers.MessageManager.SendStatus(baa.cal.aSw() + ex.Message, System.Windows.Media.Brushes.Orange);
            }
        }
#endregion
    }
}
