/*
 * Builds and manages the rule editor's state for the open rules file. It produces status badges
 * and list names for rule sets, switches files after asking about unsaved changes, and loads the
 * chosen file into the shared fields. It also raises status banners, saves with checks for changes
 * on disk and for verifier errors, keeps snapshot-based undo and redo, and refreshes buttons and
 * the problem summary. The shared fields are `_fisierVM`, `_fisier`, `_modificat`, `_modificabil`,
 * `_anulare`/`_refacere` and `_probleme`, and `_fara` suppresses selection handling while the code
 * changes the selection itself. `DeschideDocument` clears all per-file state before rebuilding the
 * badges, banners, problems, tree and buttons.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using VelviLin.Content.Reguli;
using VelviLin.Helpers;
using RuleEngine;

namespace VelviLin.Content
{
    /// <summary>
    ///     Editorul de reguli: lista fișierelor de reguli, arborele editabil al regulilor,
    ///     editorul de XML, verificatorul de reguli și rularea de test pe un document.
    /// </summary>
    public partial class RuleEditorView
    {
        /// <summary>Insigne de stare pentru un set de reguli.</summary>
        private static List<InsignaReguli> ConstruiesteInsigne(RuleEngine.SetReguli set, List<RuleEngine.SetReguli> toateSeturile)
        {
            var insigne = new List<InsignaReguli>();
            // Sets not from the server stack their own badges and return early, so none of the
            // server badges below are added. For example, an inactive copy whose original changed
            // gets three badges: copy, original changed and inactive.
            if (set.Sursa != SursaSetReguli.Server)
            {
                if (set.EroareCitire != null)
                    insigne.Add(new InsignaReguli(Strings.asH(), CuloareInsigna.Eroare, set.EroareCitire));

                if (set.EsteCopie)
                    insigne.Add(new InsignaReguli(Strings.ash() + set.CopieDupa, CuloareInsigna.Accent, Strings.asI()));
                if (set.OriginalSchimbat)
                    insigne.Add(new InsignaReguli(Strings.asi(), CuloareInsigna.Avertisment, Strings.asJ()));
                // A copy whose original is gone gets this neutral badge as well as the copy badge
                // above.
                if (set.EsteCopie && !set.OriginalExista)
                    insigne.Add(new InsignaReguli(Strings.asj(), CuloareInsigna.Neutru, null));
                if (!set.Activ)
                    insigne.Add(new InsignaReguli(Strings.asK(), CuloareInsigna.Neutru, Strings.ask()));
                return insigne;
            }

            // fișierul implicit de generare a actelor
            if (!set.Activ && set.ActivImplicit)
                insigne.Add(new InsignaReguli(Strings.asd(), CuloareInsigna.Avertisment, Strings.asE()));
            else if (!set.Activ)
                insigne.Add(new InsignaReguli(Strings.ase(), CuloareInsigna.Neutru, Strings.asF()));
            else if (!set.ActivImplicit)
                insigne.Add(new InsignaReguli(Strings.asf(), CuloareInsigna.Succes, null));

            // Flags an active server set that some sector copy was made from, matching the copy's
            // `CopieDupa` to this set's `Nume` without regard to case.
            if (set.Activ && toateSeturile.Exists(s =>
                    s.Sursa == SursaSetReguli.Sector && s.EsteCopie &&
                    string.Equals(s.CopieDupa, set.Nume, StringComparison.OrdinalIgnoreCase)))
                insigne.Add(new InsignaReguli(Strings.asG(), CuloareInsigna.Avertisment, Strings.asg()));

            return insigne;
        }

        /// <summary>Nume din listă: non-clone → numele curat; clonă → nume @ copie dupa.</summary>
        private static string NumeListei(RuleEngine.SetReguli set)
        {
            // Server sets get a suffix after the name. Copies show their own name followed by the
            // name of the set they were copied from, and other sets show the bare name.
            if (set.Sursa == SursaSetReguli.Server)
                return set.Nume + Strings.asL();
            if (set.EsteCopie)
                return set.Nume + Strings.asl() + set.CopieDupa + Strings.aq();
            return set.Nume;
        }

        /// <summary>Aplică pe disc starea activă a unui set.</summary>
        private void AplicaActivSet(FisierReguliVM fv)
        {
            // Does nothing while `_fara` is set, when no set is attached, or when there is no
            // sector folder to write to.
            if (_fara || fv.Set == null || _folderSector is null)
                return;

            try
            {
                // Writes the active state to disk. On success a status message reports the new
                // state; a failure is shown in an error box instead.
                SeturiReguli.SeteazaActiv(_folderSector, fv.Set, fv.Activ);
                MessageManager.SendStatus(fv.Activ ? Strings.arv() + fv.Nume + Strings.asm()
                    : Strings.arv() + fv.Nume + Strings.asM(), Brushes.LimeGreen);
            }
            catch (Exception ex)
            {
                MessageBox.Show(Window.GetWindow(this), Strings.asN() + ex.Message,
                    Strings.aRQ(), MessageBoxButton.OK, MessageBoxImage.Error);
            }

            // The file list is reloaded whether or not the write succeeded. The reload is queued
            // on the dispatcher, so it runs after the current call finishes rather than from
            // inside it.
            Dispatcher.BeginInvoke(new Action(() => ReincarcaFisiere()));
        }

        #region Fișierele alăturate + versiunea de pe server

        private void listaFisiere_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Ignores items that are not file view models, re-selecting the file already open, and
            // selection changes made while `_fara` is set.
            if (_fara || listaFisiere.SelectedItem is not FisierReguliVM fv ||
                ReferenceEquals(fv, _fisierVM))
                return;

            // If the user cancels, the previous item is selected again. `_fara` is held around
            // that assignment so the selection event it raises returns at once instead of
            // re-entering this check.
            if (!PasePrinModificarile())
            {
                _fara = true;
                listaFisiere.SelectedItem = _fisierVM;
                _fara = false;
                return;
            }

            DeschideDocument(fv);
        }

        /// <summary>
        ///     Întreabă dacă se salvează modificările regulilor locale deschise.
        /// </summary>
        private bool PasePrinModificarile()
        {
            // No prompt is needed when nothing changed or the file cannot be edited, and the
            // switch proceeds.
            if (!_modificat || !_modificabil)
                return true;

            MessageBoxResult raspuns = MessageBox.Show(Window.GetWindow(this),
                Strings.aSx() + _fisierVM?.Nume + Strings.aSY(),
                Strings.aRQ(), MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
            // Yes proceeds only if the save succeeds, No discards the edits and proceeds, and
            // Cancel or closing the box keeps the current file.
            return raspuns switch
            {
                MessageBoxResult.Yes => SalveazaFisierul(),
                MessageBoxResult.No => true,
                _ => false,
            };
        }

        /// <summary>Deschide fișierul de reguli al elementului ales.</summary>
        private void DeschideDocument(FisierReguliVM fv)
        {
            // Per-file fields are reset first, so a failed load leaves no stale path, error or
            // timestamp from the previous file.
            _fisierVM = fv;
            _eroareFisier = null;
            _dataPeDisc = null;

            FisierReguli? fisier = null;
            try
            {
                // Server files are parsed from the set's in-memory content and record no disk
                // timestamp, so the change-on-disk check in `SalveazaFisierul` never runs for
                // them. Sets that already failed to read are not parsed again; their error is kept
                // instead.
                if (fv.Loc == LocFisierReguli.Server)
                {
                    fisier = FisierReguli.DinXml(fv.Set.Continut);
                }
                else if (fv.Set?.EroareCitire is not null)
                {
                    _eroareFisier = fv.Set.EroareCitire;
                }
                else
                {
                    fisier = FisierReguli.Incarca(fv.Cale);
                    // The last write time is remembered so a save can detect that another program
                    // changed the file after it was loaded.
                    _dataPeDisc = File.GetLastWriteTimeUtc(fv.Cale);
                }
            }
            catch (Exception ex)
            {
                // Any load exception becomes the error text shown in the banner, and `fisier`
                // stays null.
                _eroareFisier = ex.Message;
            }

            _fisier = fisier;
            // The file is editable only when it loaded and the list item allows changes.
            _modificabil = fisier != null && fv.PoateFiModificat;
            // Undo and redo history, the edit-coalescing key, the node map, the collapsed nodes
            // and the pending XML edit all belong to the previous file and are cleared.
            _anulare.Clear();
            _refacere.Clear();
            _cheieEditare = null;
            _vmDupaNod.Clear();
            _restranse.Clear();
            _xmlEditat = false;
            SeteazaModificat(false);
            SelecteazaTraseul(null, null);
            ActualizeazaInsignele();
            ConstruiesteBenzi();
            VerificaSiEvidentiaza();
            ConstruiesteArbore(true);
            // Hides any test result left from the previous file.
            pnlRezultatTest.Visibility = Visibility.Collapsed;
            ActualizeazaButoane();
        }

        /// <summary>
        /// Closes the current file without opening another. The undo lists are not cleared here,
        /// but `_modificabil` is false, so `ActualizeazaButoane` disables undo and redo.
        /// </summary>
        private void PierdeFisierul()
        {
            _fisierVM = null;
            _fisier = null;
            _modificabil = false;
            SeteazaModificat(false);
            SelecteazaTraseul(null, null);
            ActualizeazaInsignele();
            ConstruiesteBenzi();
            VerificaSiEvidentiaza();
            ConstruiesteArbore(true);
            ActualizeazaButoane();
        }

        /// <summary>Cartea fișierului deschis.</summary>
        private void ActualizeazaInsignele()
        {
            // With no file open, placeholder texts are shown and the badge list is emptied.
            if (_fisierVM == null)
            {
                txtNumeFisier.Text = Strings.asn();
                txtDescriereFisier.Text = Strings.asO();
                lstInsigneFisier.ItemsSource = null;
                return;
            }

            txtNumeFisier.Text = _fisierVM.Nume;

            var insigne = new List<InsignaReguli>();
            // The location badge comes first, with the path as its detail for sector and external
            // files. The set's own badges follow, then an unsaved-changes badge when the file is
            // modified.
            insigne.Add(_fisierVM.Loc switch
            {
                LocFisierReguli.Server => new InsignaReguli(Strings.aso(), CuloareInsigna.Neutru, null),
                LocFisierReguli.Sector => new InsignaReguli(Strings.asP(), CuloareInsigna.Neutru, _fisierVM.Cale),
                _ => new InsignaReguli(Strings.asp(), CuloareInsigna.Neutru, _fisierVM.Cale),
            });
            insigne.AddRange(_fisierVM.Insigne);
            if (_modificat)
                insigne.Add(new InsignaReguli(Strings.asQ(), CuloareInsigna.Avertisment, Strings.asq()));
            lstInsigneFisier.ItemsSource = insigne;

            // The loaded file's description is preferred, then the set's. If both are blank, the
            // rule count is shown when a file is loaded, otherwise `Strings.v()`.
            var descriere = _fisier?.Descriere ?? _fisierVM.Set?.Descriere;
            txtDescriereFisier.Text = string.IsNullOrWhiteSpace(descriere)
                ? _fisier == null ? Strings.v() : $"{_fisier.NumarReguli}{Strings.asB()}"
                : descriere;
        }

        #endregion

        #region Benzile de stare, verificarea, butoane

        private void ConstruiesteBenzi()
        {
            // Banners are rebuilt from scratch on every call.
            pnlBenzi.Children.Clear();
            if (_fisierVM is not { } fv)
                return;

            // A load error shows one error banner and nothing else.
            if (_eroareFisier != null)
            {
                AdaugaBanda(Strings.Dx(),
                    Strings.asR() + _eroareFisier + Strings.asr());
                return;
            }

            var setCurent = fv.Set;
            // Server files get a banner with a button that activates the set; external files get a
            // banner with no button.
            if (fv.Loc == LocFisierReguli.Server)
            {
                AdaugaBanda(Strings.EF(), Strings.asS(),
                    (Strings.ass(), () => SeteazaActivSet(setCurent, true)));
            }
            else if (fv.Loc == LocFisierReguli.Extern)
            {
                AdaugaBanda(Strings.EF(), Strings.asT());
            }

            // The remaining banners apply only to sector files that have a set.
            if (setCurent is null || fv.Loc != LocFisierReguli.Sector)
                return;

            if (!setCurent.Activ)
            {
                AdaugaBanda(Strings.EF(), Strings.ast(),
                    (Strings.asU(), () => SeteazaActivSet(setCurent, true)));
            }

            // Only copies, meaning files with a non-empty `CopieDupa`, go on to the comparison
            // with their original.
            var copie = _fisier?.CopieDupa;
            if (copie is not { Length: > 0 })
                return;

            // The original is the server set the copy was made from. If it is missing or has no
            // content, the banner says so and stops before any comparison.
            var original = Original(copie);
            if (original?.Continut is null)
            {
                AdaugaBanda(Strings.EF(), Strings.asu() + copie + Strings.asV());
                return;
            }

            // The original counts as changed only when the copy recorded a source fingerprint and
            // the original's current fingerprint differs from it, ignoring case. A copy with no
            // recorded fingerprint is never flagged.
            var originalSchimbat = !string.IsNullOrWhiteSpace(_fisier!.AmprentaSursa) &&
                                   !string.Equals(SeturiReguli.Amprenta(original.Continut), _fisier.AmprentaSursa,
                                       StringComparison.OrdinalIgnoreCase);
            // The copy date is formatted into the message when present, otherwise `Strings.v()` is
            // used in its place.
            var dataCopie = _fisier.CopiatLa is { } copiatLa
                ? Strings.asv() + copiatLa.ToString(Strings.FQ()) + Strings.aq()
                : Strings.v();
            // Both branches offer the same compare button. Only the banner kind and the message
            // differ.
            if (originalSchimbat)
                AdaugaBanda(Strings.DY(),
                    Strings.arv() + copie + Strings.asW() + dataCopie + Strings.asw(),
                    (Strings.asX(), ComparaCuOriginalul));
            else
                AdaugaBanda(Strings.EF(),
                    Strings.asu() + copie + Strings.asx() + dataCopie + Strings.asY(),
                    (Strings.asX(), ComparaCuOriginalul));

            // When both the copy and its original are active, a warning offers to deactivate the
            // original.
            if (setCurent.Activ && original.Activ)
                AdaugaBanda(Strings.DY(), Strings.asy() + copie + Strings.asZ(),
                    (Strings.asz(), () => SeteazaActivSet(original, false)));
        }

        /// <summary>
        /// Returns the first server set whose name matches, ignoring case, or null when none does.
        /// The property pattern also skips list items that have no set.
        /// </summary>
        private RuleEngine.SetReguli? Original(string nume) =>
            _fisiere.Select(f => f.Set).FirstOrDefault(s => s is {Sursa: SursaSetReguli.Server} &&
                                                      string.Equals(s.Nume, nume, StringComparison.OrdinalIgnoreCase));

        /// <summary>
        /// Unlike `AplicaActivSet`, this does not check `_fara` and does not reload the file list.
        /// It refreshes the selected documents, the badges and the banners even when the write
        /// failed.
        /// </summary>
        private void SeteazaActivSet(RuleEngine.SetReguli set, bool activ)
        {
            if (_folderSector is null)
                return;
            try
            {
                SeturiReguli.SeteazaActiv(_folderSector, set, activ);
            }
            catch (Exception ex)
            {
                MessageBox.Show(Window.GetWindow(this), ex.Message, Strings.aRQ(), MessageBoxButton.OK, MessageBoxImage.Error);
            }

            InvalideazaDocsSelectate(null);
            ActualizeazaInsignele();
            ConstruiesteBenzi();
        }

        /// <summary>
        /// `tip` selects the title text and foreground resource. The kind used for load errors and
        /// `Strings.DY()` each have their own, and any other value falls to the third choice.
        /// </summary>
        private void AdaugaBanda(string tip, string mesaj, params (string Eticheta, Action Actiune)[] butoane)
        {
            var rand = new DockPanel();

            // butoanele stau la dreapta benzii
            var butoaneDreapta = new StackPanel {Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center};
            // The button panel is added before the title and the detail. `DockPanel` fills its
            // remaining space with the last child, so the detail text takes whatever width is
            // left.
            DockPanel.SetDock(butoaneDreapta, Dock.Right);
            foreach (var (eticheta, actiune) in butoane)
            {
                var buton = new Button {Content = eticheta, Margin = new Thickness(8, 0, 0, 0)};
                buton.SetResourceReference(FrameworkElement.StyleProperty, Strings.aTA());
                // The foreach variable is a new variable on each pass, so each button's handler
                // runs its own action.
                buton.Click += (_, _) => actiune();
                butoaneDreapta.Children.Add(buton);
            }
            rand.Children.Add(butoaneDreapta);

            var titlu = new TextBlock
            {
                Text = tip == Strings.Dx() ? Strings.aTa() : tip == Strings.DY() ? Strings.aTB() : Strings.aTb(),
                Margin = new Thickness(0, 1, 10, 0),
                VerticalAlignment = VerticalAlignment.Top
            };
            titlu.SetResourceReference(FrameworkElement.StyleProperty, Strings.aTC());
            titlu.SetResourceReference(TextBlock.ForegroundProperty,
                tip == Strings.Dx() ? Strings.wZ() : tip == Strings.DY() ? Strings.Sw() : Strings.aby());
            DockPanel.SetDock(titlu, Dock.Left);
            rand.Children.Add(titlu);

            var detaliu = new TextBlock {Text = mesaj, TextWrapping = TextWrapping.Wrap, VerticalAlignment = VerticalAlignment.Center};
            detaliu.SetResourceReference(TextBlock.ForegroundProperty, Strings.SX());
            rand.Children.Add(detaliu);

            // The banner kind is kept on `Tag` of the border.
            var banda = new Border {Tag = tip};
            banda.SetResourceReference(FrameworkElement.StyleProperty, Strings.aTc());
            banda.Child = rand;
            pnlBenzi.Children.Add(banda);
        }

        private void SeteazaModificat(bool modificat)
        {
            // Keeps the list item's flag in step with the view's flag, then refreshes the badges
            // and buttons that depend on it.
            _modificat = modificat;
            if (_fisierVM != null)
                _fisierVM.Modificat = modificat;
            ActualizeazaInsignele();
            ActualizeazaButoane();
        }

        /// <summary>Scrie fișierul înapoi pe disc.</summary>
        private bool SalveazaFisierul()
        {
            // Refuses when nothing is loaded, the file cannot be edited, or there is no path, as
            // with server files.
            if (_fisier == null || !_modificabil || _fisierVM?.Cale is not string cale)
                return false;

            // Falls back to the main window as owner when this view is not hosted in a window.
            var fereastra = Window.GetWindow(this) ?? Application.Current.MainWindow;

            // XML deschis dar nu aplicat
            if (_xmlEditat)
            {
                // Cancel aborts the save, and Yes applies the XML but aborts if that fails. No
                // rebuilds the tree and saves the model as it is.
                var raspuns = MessageBox.Show(fereastra,
                    Strings.aTD(),
                    Strings.aRQ(), MessageBoxButton.YesNoCancel, MessageBoxImage.Question);

                if (raspuns == MessageBoxResult.Cancel)
                    return false;

                if (raspuns == MessageBoxResult.Yes && !AplicaXml())
                    return false;

                if (raspuns == MessageBoxResult.No)
                    ConstruiesteArbore(true);
            }

            // Runs only when the file exists and a load time was recorded. If the file changed on
            // disk since then, any answer but Yes aborts.
            if (File.Exists(cale) && _dataPeDisc.HasValue && File.GetLastWriteTimeUtc(cale) != _dataPeDisc &&
                MessageBox.Show(fereastra,
                    Strings.aTd(),
                    Strings.aRQ(), MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes)
                return false;

            // Re-runs the verifier so the count matches the current model. Only errors prompt;
            // warnings do not. For example, a count of 1 takes the singular text and 3 takes the
            // plural.
            VerificaSiEvidentiaza();
            var erori = _probleme.Count(p => p.Gravitate == GravitateProblema.Eroare);
            if (erori > 0 &&
                MessageBox.Show(fereastra,
                    Strings.aTE() + erori + Strings.V() + (erori == 1 ? Strings.aLI() : Strings.aSS()) + Strings.aTe(),
                    Strings.aRQ(), MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes)
                return false;

            try
            {
                // A failed write shows the message and returns false, so the modified flag and the
                // undo history stay as they were.
                _fisier.Salveaza(cale);
            }
            catch (Exception ex)
            {
                MessageBox.Show(fereastra, Strings.aTF() + ex.Message, Strings.aRQ(), MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }

            // Records the new write time so the next save does not mistake this write for an
            // outside change.
            _dataPeDisc = File.GetLastWriteTimeUtc(cale);
            // Clears the engine cache so later runs use the saved content.
            RuleEngine.RuleEngineRunner.ClearCache();
            SeteazaModificat(false);
            InvalideazaDocsSelectate(null);
            ActualizeazaInsignele();
            ConstruiesteBenzi();
            MessageManager.SendStatus(Strings.aTf() + Path.GetFileName(cale) + Strings.az(), Brushes.LimeGreen);
            return true;
        }

        private void btnSalveaza_Click(object sender, RoutedEventArgs e) => SalveazaFisierul();

        /// <summary>De pe locul lui — arborele se reconstruiează din setul de reguli.</summary>
        private void btnRenunta_Click(object sender, RoutedEventArgs e)
        {
            // Only acts when a file is open and modified, and only after the user confirms.
            if (!_modificat || _fisierVM is not {} fv)
                return;

            if (MessageBox.Show(Window.GetWindow(this),
                    Strings.aTG(), Strings.aRQ(), MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                return;

            SeteazaModificat(false);
            // Reloading discards the in-memory model along with its undo and redo history.
            DeschideDocument(fv);
        }

        #endregion

        #region Editare arbore, anulare, refacere

        /// <summary>
        ///     Salvează starea curentă pentru anulare; editările succesive cu aceeași <paramref name="cheie"/>
        ///     se anulează dintr-o singură mișcare.
        /// </summary>
        private void MementoPentruSchimbarea(string? cheie = null)
        {
            // A snapshot holds the whole file as text together with the path of the selected node.
            if (_fisier == null)
                return;

            // A non-null key equal to the previous edit's key adds no snapshot, so a run of edits
            // to the same field undoes in one step. A null key always adds a snapshot.
            if (cheie != null && cheie == _cheieEditare)
                return;

            _cheieEditare = cheie;
            _anulare.Add(new MementoRegula(_fisier.CatreText(), TraseulNodului(_selectat)));
            // The history is capped at `PasiAnulare` entries, and the oldest is dropped first.
            if (_anulare.Count > PasiAnulare)
                _anulare.RemoveAt(0);
            // A new edit makes the redo history invalid.
            _refacere.Clear();
            ActualizeazaButoane();
        }

        private void btnAnuleaza_Click(object sender, RoutedEventArgs e) => Anuleaza();
        private void btnRefa_Click(object sender, RoutedEventArgs e) => Reface();

        private void Anuleaza() =>
            InterschimbaMementouri(_anulare, _refacere);

        private void Reface() =>
            InterschimbaMementouri(_refacere, _anulare);

        private void InterschimbaMementouri(
            List<MementoRegula> din,
            List<MementoRegula> catre)
        {
            if (din.Count == 0 || _fisier == null || !_modificabil)
                return;

            // Undo and redo share this logic. The current state is pushed onto the other stack,
            // and the newest snapshot is popped and restored. For example, with undo [A, B] and
            // current C, undoing leaves redo [C], undo [A] and the model at B.
            catre.Add(new MementoRegula(_fisier.CatreText(), TraseulNodului(_selectat)));
            var memento = din[^1];
            din.RemoveAt(din.Count - 1);

            _fisier = FisierReguli.DinText(memento.Text);
            // Clears the key so the first edit after an undo or redo always takes a fresh
            // snapshot.
            _cheieEditare = null;
            SelecteazaTraseul(memento.Selectie, null);
            // Marks the file modified and restarts the timer. The tree is rebuilt when the timer
            // fires, not here.
            TrateazaModificareaSursei();
        }

        /// <summary>
        ///     Marchează modificarea și repornește cronometrul de reconstruire.
        /// </summary>
        private void TrateazaModificareaSursei()
        {
            // The flag is set only on the first change, which avoids repeated badge and button
            // refreshes.
            if (!_modificat)
                SeteazaModificat(true);

            // Stopping before starting restarts the countdown, so a burst of edits leads to a
            // single rebuild after the last one.
            _temporizator.Stop();
            _temporizator.Start();

            ActualizeazaButoane();
        }

        /// <summary>Direct, fără așteptarea cronometrului (butoanele mutării, duplicării etc.).</summary>
        private void ReconstruiesteArboreAcum()
        {
            // Bypasses the timer. The tree is rebuilt with `false`, unlike the `true` used when a
            // file is opened, and the selected rule's XML is refreshed.
            VerificaSiEvidentiaza();
            ConstruiesteArbore(false);
            if (_selectat != null)
                ActualizeazaXmlRegula();
        }

        private void ActualizeazaButoane()
        {
            var areFisier = _fisier != null;
            btnSalveaza.IsEnabled = _modificabil && _modificat;
            // Discarding is allowed for any modified file except a server file, even one that
            // cannot be edited.
            btnRenunta.IsEnabled = _modificat && _fisierVM?.Loc != LocFisierReguli.Server;
            btnAnuleaza.IsEnabled = _modificabil && _anulare.Count > 0;
            btnRefa.IsEnabled = _modificabil && _refacere.Count > 0;
            btnAdauga.IsEnabled = _modificabil;

            var regula = _selectat;
            // `pozitie` is the selected rule's index among its siblings, or -1 when nothing is
            // selected or no sibling list is found. For example, with siblings [X, Block, Y] and Y
            // selected, index 2 enables Up and disables Down (2 < 2 is false). It also enables
            // moving into a block, because index 1 is a block.
            var seturiFrate = regula != null && areFisier ? GasesteSeturiFrate(regula) : null;
            var pozitie = seturiFrate?.IndexOf(regula.Nod) ?? -1;
            btnDuplica.IsEnabled = _modificabil && regula != null;
            btnStergeRegula.IsEnabled = _modificabil && regula != null;
            btnSus.IsEnabled = _modificabil && pozitie > 0;
            btnJos.IsEnabled = _modificabil && seturiFrate != null && pozitie >= 0 && pozitie < seturiFrate.Count - 1;
            btnInBloc.IsEnabled = _modificabil && seturiFrate != null && pozitie > 0 && seturiFrate[pozitie - 1].EsteBloc;
            btnDinBloc.IsEnabled = _modificabil && regula?.Parinte != null;
            // The tree's `Tag` carries the editable flag.
            arbore.Tag = _modificabil;

            // The XML editor accepts edits when the file is editable or `PoateReparaXml` holds.
            // Applying also requires that the text was edited.
            txtXml.IsReadOnly = !_modificabil && !PoateReparaXml;
            btnAplicaXml.IsEnabled = _xmlEditat && (_modificabil || PoateReparaXml);

            // A test run needs a loaded file and at least one document to test against.
            btnRuleazaTest.IsEnabled = areFisier && cmbDocumentTest.Items.Count > 0;
            btnCopiazaFisier.IsEnabled = _fisierVM?.Set?.Continut != null;
        }

        #endregion

        #region Verificator

        private void VerificaSiEvidentiaza()
        {
            // With no file loaded the problem list is empty. Otherwise the list is sorted by
            // severity in the enum's order.
            _probleme = _fisier == null ? [] : RuleEngine.VerificatorReguli.Verifica(_fisier);
            EvidentiazaProblemeleInArbore();
            listaProbleme.ItemsSource = _probleme.OrderBy(p => p.Gravitate).Select(CreeazaProblemaVM).ToList();

            var erori = _probleme.Count(p => p.Gravitate == GravitateProblema.Eroare);
            var avertismente = _probleme.Count(p => p.Gravitate == GravitateProblema.Avertisment);
            // Information items are whatever is neither an error nor a warning.
            var informatii = _probleme.Count - erori - avertismente;

            // The badge counts only errors and warnings. Its background resource depends on
            // whether any error exists.
            insignaProbleme.Visibility = erori + avertismente > 0 ? Visibility.Visible : Visibility.Collapsed;
            insignaProbleme.SetResourceReference(Border.BackgroundProperty, erori > 0 ? Strings.wZ() : Strings.Sw());
            txtNumarProbleme.Text = (erori + avertismente).ToString();
            // Shows one text when no file is loaded and another when there are no problems.
            // Otherwise it joins three counts, each with its singular or plural word.
            txtRezumatProbleme.Text = _fisier == null
                ? Strings.aTi()
                : erori + avertismente + informatii == 0
                    ? Strings.aTI()
                    : Plurale(erori, Strings.aLI(), Strings.aSS()) + Strings.aQ() +
                      Plurale(avertismente, Strings.aLi(), Strings.aSs()) + Strings.aQ() +
                      Plurale(informatii, Strings.aTg(), Strings.aTH()) + Strings.jV() +
                      Strings.aTh();

            // Refreshes the selected rule's problem display so it matches the new results.
            if (_selectat != null)
                ActualizeazaProblemele();
        }

        #endregion
    }
}
