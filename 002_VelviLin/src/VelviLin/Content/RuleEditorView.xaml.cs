/*
 * Implements the rule editor's context menus and the file commands behind them: creating, copying,
 * renaming, deleting, importing, exporting, opening externally, removing from the list and
 * comparing a copy with its original. Right-clicks on the tree or the file list walk the visual
 * tree up to the clicked item. The menu entries then depend on whether the open document is
 * editable (_modificabil) and on where a file lives (sector, external list or server). File
 * commands change the disk through SeturiReguli and then rebuild the list with ReincarcaFisiere,
 * usually through ReincarcaSiSelecteazaReguli, which lets PasePrinModificarile guard unsaved edits
 * before another file is opened. The open file is tracked as _fisierVM plus its in-memory tree
 * _fisier, and EsteDocument decides when a command must use that in-memory tree instead of the
 * stored XML.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Win32;
using VelviLin.Content.Reguli;
using VelviLin.Helpers;
using RuleEngine;

namespace VelviLin.Content
{
    public partial class RuleEditorView : UserControl
    {
        // clic dreapta pe un nod sau pe zona de sub arbore: nodul de sub cursor
        // devine nodul selectat, apoi se arată meniul
        private void Arbore_MenuContext(object sender, MouseButtonEventArgs e)
        {
            // OriginalSource is usually an inner visual such as a text block, so the loop climbs
            // parents until it reaches a TreeViewItem or runs out at the root.
            var obj = e.OriginalSource as DependencyObject;
            while (obj != null && obj is not TreeViewItem) obj = VisualTreeHelper.GetParent(obj);
            // A click below the last node finds no TreeViewItem, so the previous selection stays
            // and the node items below act on it.
            if (obj is TreeViewItem item && item.DataContext is NodRegulaVM vm)
                SelecteazaTraseul(null, vm.Nod);

            // A fresh menu is built on every right-click, so its items always reflect the current
            // _modificabil and _selectat.
            var menu = new ContextMenu();
            // Creation entries exist only for editable files; ElementeMeniuAdaugare supplies the
            // submenu items.
            if (_modificabil)
            {
                var inserare = new MenuItem
                {
                    Header = rm.p.Traducere("rule_editor_context_menu_creeaza_buclaToate", rm.p.EnglishProposal("Creează...")),
                    Icon = Imagine(rm.p.Traducere("rule_editor_context_menu_creeaza_buclaTODO", rm.p.EnglishProposal("rule_editor_context_menu_creeaza_buclaTODO")))
                };
                foreach (var m in ElementeMeniuAdaugare())
                    inserare.Items.Add(m);
                menu.Items.Add(inserare);
                menu.Items.Add(new Separator());
            }

            // Node items need a selected node, so a click on empty space with nothing selected
            // yields only the creation submenu, or no items at all.
            if (_selectat != null)
            {
                if (_modificabil)
                {
                    // The label follows the node's current state: an active node offers
                    // deactivation and an inactive one offers activation, both wired to
                    // ComutaActiv.
                    menu.Items.Add(Elem(_selectat.Nod.Activ ? rm.p.Traducere("rule_editor_context_menu_Dezactiveaza", rm.p.EnglishProposal("Dezactivează")) : rm.p.Traducere("rule_editor_context_menu_Activeaza", rm.p.EnglishProposal("Activează")),
                        rm.p.Traducere("rule_editor_context_menu_open_file", rm.p.EnglishProposal("Schimbă")), ComutaActiv));
                    menu.Items.Add(Elem(rm.p.Traducere("rule_editor_context_menu_patch", rm.p.EnglishProposal("Modifică")), rm.p.Traducere("rule_editor_context_menu_open_file", rm.p.EnglishProposal("Schimbă")), Duplica));
                }
                // This entry, wired to Copiaza, is added even for read-only files, because it sits
                // outside the _modificabil checks.
                menu.Items.Add(Elem(rm.p.Traducere("rule_editor_context_menu_Fa_duplicat", rm.p.EnglishProposal("Fă duplicat")), rm.p.Traducere("rule_editor_context_menu_Fa_duplicat", rm.p.EnglishProposal("Fă o copie")), Copiaza));
                if (_modificabil)
                {
                    menu.Items.Add(Elem(rm.p.Traducere("rule_editor_context_menu_Fa_o_copia_nod", rm.p.EnglishProposal("Fă o copie a nodului...")), "Luați regula de aici și inserați-o necunosctă",
                        Decupeaza));
                    menu.Items.Add(Elem(rm.p.Traducere("rule_editor_context_menu_Importa_din_drag_drop", rm.p.EnglishProposal("Importă din drag-and-drop")), "rule_editor_context_menu_Importa_din_drag_drop_sunt_xml",
                        Lipeste));
                    menu.Items.Add(new Separator());

                    menu.Items.Add(Elem(rm.p.Traducere("rule_editor_context_menu_Urca", rm.p.EnglishProposal("Urcă")), rm.p.Traducere("rule_editor_context_menu_Urca_cu_1", rm.p.EnglishProposal("Ridica cu 1")), MutaSus));
                    menu.Items.Add(Elem(rm.p.Traducere("rule_editor_context_menu_Coboara", rm.p.EnglishProposal("Coboară")), rm.p.Traducere("rule_editor_context_menu_Coboara_cu_1", rm.p.EnglishProposal("Coboară cu1")), MutaJos));
                    menu.Items.Add(Elem(rm.p.Traducere("rule_editor_context_menu_Urca_capat", rm.p.EnglishProposal("Urcă la capăt")), rm.p.Traducere("rule_editor_context_menu_Urca_capat_optiune", rm.p.EnglishProposal("Mută deasupra primului vecin comun din arbore")),
                        MutaSusCapat));
                    menu.Items.Add(Elem(rm.p.Traducere("rule_editor_context_menu_Coboara_capat", rm.p.EnglishProposal("Coboară la capăt")), rm.p.Traducere("rule_editor_context_menu_Coboara_capat_optiune", rm.p.EnglishProposal("Mută sub ultimul vecin comun din arbore")),
                        MutaJosCapat));
                    menu.Items.Add(new Separator());

                    menu.Items.Add(Elem(rm.p.Traducere("rule_editor_context_menu_Sterge", rm.p.EnglishProposal("Şterge")), rm.p.Traducere("rule_editor_context_menu_Sterge_nodurile_de_mai_jos", rm.p.EnglishProposal("Șterge nod, copii, extensii")),
                        Elimina));
                }
            }

            // fișierele de pe server sunt doar de citit
            if (!_modificabil)
            {
                // Read-only files from the server get one extra entry wired to CopiazaInSector.
                // Read-only files from elsewhere get none here.
                if (_fisierVM?.Loc == LocFisierReguli.Server)
                {
                    menu.Items.Add(new Separator());
                    menu.Items.Add(Elem(rm.p.Traducere("rule_editor_context_menu_Destinatia_este", rm.p.EnglishProposal("Destinația este de fapt")), rm.p.Traducere("rule_editor_context_menu_open_file", rm.p.EnglishProposal("Schimbă")),
                        CopiazaInSector));
                }
            }

            // An empty menu is never opened. This happens, for example, for a read-only non-server
            // file with no selection.
            if (menu.Items.Count > 0)
            {
                menu.PlacementTarget = arbore;
                menu.IsOpen = true;
            }

            // The event is marked handled even when no menu opens, so the tree's default
            // right-click handling never runs.
            e.Handled = true;
        }

        /// <summary>
        /// Passing no source makes the dialog create an empty rule file.
        /// </summary>
        private void Nou(object sender, RoutedEventArgs e) => Adauga(ModFisierReguli.Nou, null);
        /// <summary>
        /// With no file loaded, the source is null and Adauga behaves like a new empty file.
        /// </summary>
        private void CopieSector(object sender, RoutedEventArgs e) => Adauga(ModFisierReguli.Copie, _fisierVM?.Set);
        private void BtnMaiMulteFisiere_Click(object sender, RoutedEventArgs e)
        {
            // The menu describes the loaded file; when none is loaded, only the general open,
            // import and explorer entries appear.
            var ctx = CreeazaMeniuFisier(_fisierVM);
            ctx.PlacementTarget = btnMaiMulteFisiere;
            ctx.Placement = PlacementMode.Bottom;
            ctx.IsOpen = true;
        }

        // clic dreapta pe un fișier din listă: selectează-l și arată meniul lui
        private void Lista_MenuContext(object sender, MouseButtonEventArgs e)
        {
            // Climbs from the clicked visual to its ListBoxItem, whose DataContext is the file's
            // view model.
            var obj = e.OriginalSource as DependencyObject;
            while (obj != null && obj is not ListBoxItem) obj = VisualTreeHelper.GetParent(obj);
            // Clicks outside any item, or on an item of another type, show nothing and leave the
            // event unhandled.
            if (obj is not ListBoxItem { DataContext: FisierReguliVM vm }) return;

            // cursul e pe alt fișier decât cel încărcat: clic dreapta îl selectează
            // (schimbul poate cere salvarea)
            if (vm != _fisierVM) listaFisiere.SelectedItem = vm;
            // This second check runs after the selection change above. Only when that change
            // actually loaded the clicked file, and was not cancelled at a save prompt, does the
            // menu open.
            if (vm != _fisierVM) return;

            var ctx = CreeazaMeniuFisier(vm);
            ctx.PlacementTarget = listaFisiere;
            ctx.IsOpen = true;
            e.Handled = true;
        }

        // meniul unui fișier: fișierele din sector se redenumesc și se șterg,
        // cele externe doar se scot din listă
        private ContextMenu CreeazaMeniuFisier(FisierReguliVM? vm)
        {
            // Entries are added conditionally, so the menu is assembled top-down from the file's
            // state, then the general entries follow.
            var menu = new ContextMenu();
            // A file whose XML content was read can be copied into a new sector file.
            if (vm?.Set?.Continut != null)
                menu.Items.Add(Elem(rm.p.Traducere("rule_editor_context_menu_Scrie_in_fisier", rm.p.EnglishProposal("Scrie în fișier...")), rm.p.Traducere("rule_editor_context_menu_open_file", rm.p.EnglishProposal("Schimbă")),
                    () => Adauga(ModFisierReguli.Copie, vm.Set)));
            // Renaming is offered only for sector files that were read without error.
            if (vm?.Loc == LocFisierReguli.Sector)
                if (vm.Set?.EroareCitire == null)
                    menu.Items.Add(Elem(rm.p.Traducere("rule_editor_context_menu_Redenumeste", rm.p.EnglishProposal("Redenumește")), rm.p.Traducere("rule_editor_context_menu_open_file", rm.p.EnglishProposal("Schimbă")), () => Redenumeste(vm)));

            // The description entry opens the same dialog as renaming, which also edits the
            // description.
            if (vm != null && (_fisier != null || vm.Set?.Continut != null))
                menu.Items.Add(Elem(rm.p.Traducere("rule_editor_context_menu_Descriere_fisier", rm.p.EnglishProposal("*Descriere fișier...")), rm.p.Traducere("rule_editor_context_menu_Descriere_fisier_Un_text", rm.p.EnglishProposal("*Descriere fișier... Un text scurt")), () => Redenumeste(vm)));

            // Comparison needs a file that records the file it was copied from, and it must be the
            // one currently open, because ComparaCuOriginalul works on _fisier.
            if (vm?.Set?.CopieDupa != null && vm == _fisierVM)
                menu.Items.Add(Elem(rm.p.Traducere("rule_editor_context_menu_Reguli_generale", rm.p.EnglishProposal("Reguli generale...")), rm.p.Traducere("rule_editor_context_menu_Reguli_generale_fisier_cu", rm.p.EnglishProposal("rule_editor_context_menu_Reguli_generale_fisier_cu")), ComparaCuOriginalul));

            // Exporting is offered only for files that have a path.
            if (vm?.Cale != null)
                menu.Items.Add(Elem(rm.p.Traducere("rule_editor_context_menu_Salveaza_copie", rm.p.EnglishProposal("Salvează copie...")), rm.p.Traducere("rule_editor_context_menu_open_file", rm.p.EnglishProposal("Schimbă")), () => ExportaFisier(vm)));

            // Sector files are deleted from disk, while external files are only dropped from the
            // list. No entry offers both.
            if (vm?.Loc == LocFisierReguli.Sector)
                menu.Items.Add(Elem(rm.p.Traducere("rule_editor_context_menu_Sterge", rm.p.EnglishProposal("Şterge")), rm.p.Traducere("rule_editor_context_menu_Sterge_nodurile_de_mai_jos", rm.p.EnglishProposal("Șterge")), () => StergeFisier(vm)));
            if (vm?.Loc == LocFisierReguli.Extern)
                menu.Items.Add(Elem(rm.p.Traducere("rule_editor_context_menu_Scoate_lista", rm.p.EnglishProposal("Scoate din listă")), rm.p.Traducere("rule_editor_context_menu_Scoate_lista_descriere", rm.p.EnglishProposal("Scoate din listă deschisă curent")), () => ScoateDinLista(vm)));

            // The separator appears only when file-specific entries precede it, so the menu never
            // starts with a separator.
            if (menu.Items.Count > 0)
                menu.Items.Add(new Separator());
            menu.Items.Add(Elem(rm.p.Traducere("rule_editor_context_menu_Deschide_fisier_nou", rm.p.EnglishProposal("Deschide fișier nou...")), rm.p.Traducere("rule_editor_context_menu_Deschide_fisier_nou_fisier_de", rm.p.EnglishProposal("rule_editor_context_menu_Deschide_fisier_nou_fisier_de")), ImportaFisier));
            menu.Items.Add(Elem(rm.p.Traducere("rule_editor_context_menu_Implicit", rm.p.EnglishProposal("Implicit:")), rm.p.Traducere("rule_editor_context_menu_open_file", rm.p.EnglishProposal("Schimbă")), DeschideFisierExtern));
            // With a null or missing path, DeschideInExplorer falls back to the sector folder.
            menu.Items.Add(Elem(rm.p.Traducere("rule_editor_context_menu_Deschide", rm.p.EnglishProposal("Deschide:...")), rm.p.Traducere("rule_editor_context_menu_Salveaza_copie", rm.p.EnglishProposal("Salvează copie...")),
                () => DeschideInExplorer(vm?.Cale)));
            return menu;
        }

        // crearea unui fișier de reguli nou (gol, copie din sector sau de pe server)
        private void Adauga(ModFisierReguli mod, RuleEngine.SetReguli? sursa)
        {
            // Every new file is written into the sector folder, so nothing can be created without
            // one.
            if (_folderSector == null) return;
            // All sets already known to the list, whatever their location, are handed to the
            // dialog.
            var existente = _fisiere
                .Where(v => v.Set != null)
                .Select(v => v.Set!)
                .ToList();

            var dlg = new FisierReguliDialog(_folderSector, mod, existente, sursa, null)
            {
                Owner = Window.GetWindow(this)
            };
            // Cancelling the dialog creates nothing.
            if (dlg.ShowDialog() != true) return;

            string cale;
            try
            {
                // There are three cases. No source gives an empty file with only the description.
                // A server source is copied by SeturiReguli, and OpresteOriginalul is passed
                // along. Any other source, when it is the open document, goes through CatreText
                // and DinText, so the copy is a separate object holding the in-memory tree, edits
                // included; otherwise the stored XML is parsed.
                if (dlg.Sursa == null)
                    cale = SeturiReguli.Creeaza(_folderSector, dlg.Nume,
                        new RuleEngine.FisierReguli { Descriere = dlg.Descriere });
                else if (dlg.Sursa.Sursa == SursaSetReguli.Server)
                    cale = SeturiReguli.CopiazaDinServer(_folderSector, dlg.Sursa, dlg.Nume,
                        dlg.Descriere, dlg.OpresteOriginalul);
                else
                {
                    // arborele editat, doar dacă fișierul deschis este sursa
                    var src = EsteDocument(dlg.Sursa) && _fisier != null
                        ? RuleEngine.FisierReguli.DinText(_fisier.CatreText())
                        : RuleEngine.FisierReguli.DinXml(dlg.Sursa.Continut!);
                    // A blank description from the dialog keeps the source's own description.
                    if (!string.IsNullOrWhiteSpace(dlg.Descriere)) src.Descriere = dlg.Descriere;
                    cale = SeturiReguli.Creeaza(_folderSector, dlg.Nume, src);
                }
            }
            catch (Exception ex)
            {
                // A failure in any branch shows the message and returns before the list is
                // reloaded.
                MessageBox.Show(Window.GetWindow(this), rm.p.Traducere("rule_editor_read_asd", rm.p.EnglishProposal("Nu s-a putut crea fișierul: ")) + ex.Message, rm.p.Traducere("rule_editor_get_muied", rm.p.EnglishProposal("Reguli")),
                    MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            MessageManager.SendStatus(rm.p.Traducere("rule_editor_status_creat", rm.p.EnglishProposal("Fișier de reguli creat: ")) + Path.GetFileName(cale), Brushes.LimeGreen);
            // Reloads the list and opens the new file, provided pending changes to the current
            // document are resolved.
            ReincarcaSiSelecteazaReguli(LocFisierReguli.Sector, cale);
        }

        private bool EsteDocument(RuleEngine.SetReguli set)
        {
            // With no file open, nothing counts as the document.
            var doc = _fisierVM?.Set;
            // Both sides compare by source kind, then by path, falling back to the name when the
            // path is null, ignoring case. Two server sets with no path and names "A" and "a"
            // therefore match.
            return doc != null && doc.Sursa == set.Sursa &&
                   string.Equals(doc.Cale ?? doc.Nume, set.Cale ?? set.Nume, StringComparison.OrdinalIgnoreCase);
        }

        private void ReincarcaSiSelecteazaReguli(LocFisierReguli loc, string cale)
        {
            // The key is location plus path, uppercased. Sector and C:\R\a.rulexml gives
            // "SECTOR#C:\R\A.RULEXML", so the lookup below ignores path case.
            var cheie = $"{loc}#{cale}".ToUpperInvariant();
            // PasePrinModificarile runs first; if it returns false, the list is still reloaded but
            // with no key, and nothing new is opened.
            bool poate = PasePrinModificarile();
            ReincarcaFisiere(poate ? cheie : null);
            if (!poate) return;

            // Matches by the same key shape, so the entry must exist in _fisiere after the reload;
            // otherwise the method stops quietly.
            var vm = _fisiere.FirstOrDefault(v => $"{v.Loc}#{v.Cale}".ToUpperInvariant() == cheie);
            if (vm == null) return;
            // _fara is raised only for the programmatic selection, and the file is then opened by
            // the explicit DeschideDocument call.
            _fara = true;
            listaFisiere.SelectedItem = vm;
            _fara = false;
            DeschideDocument(vm);
        }

        private void Redenumeste(FisierReguliVM vm)
        {
            // Renaming works only on sector files that have a set.
            if (_folderSector == null || vm.Set == null) return;
            // For the open document, the starting description comes from the in-memory tree, so
            // unsaved description edits appear in the dialog.
            var descriereVeche = EsteDocument(vm.Set) ? _fisier?.Descriere : vm.Set.Descriere;
            var dlg = new FisierReguliDialog(_folderSector, ModFisierReguli.Redenumire, null, vm.Set, descriereVeche)
            {
                Owner = Window.GetWindow(this)
            };
            if (dlg.ShowDialog() != true) return;

            try
            {
                // Keeps the current path unless the name changes; later steps must use the path
                // after any rename.
                var cale = vm.Set.Cale;
                // The comparison is case-sensitive, so changing only the case of the name still
                // renames the file.
                if (!string.Equals(dlg.Nume, vm.Nume, StringComparison.Ordinal))
                    cale = SeturiReguli.Redenumeste(_folderSector, vm.Set, dlg.Nume);
                bool eDocument = EsteDocument(vm.Set);
                // Null and empty descriptions count as equal, so clearing an already empty
                // description writes nothing.
                if (!string.Equals(dlg.Descriere ?? "", descriereVeche ?? "", StringComparison.Ordinal))
                {
                    // documentul deschis se modifică în memorie; celelalte direct pe disc
                    if (eDocument && _fisier != null && _modificabil)
                    {
                        // The undo memento is taken before the change, and the file is only marked
                        // modified, not saved; the user saves it later with the other edits.
                        MementoPentruSchimbarea(null);
                        _fisier.Descriere = dlg.Descriere;
                        SeteazaModificat(true);
                    }
                    else
                    {
                        // Files that are not open, or open read-only, are loaded from the possibly
                        // renamed path, changed and saved at once.
                        var fisier = RuleEngine.FisierReguli.Incarca(cale);
                        fisier.Descriere = dlg.Descriere;
                        fisier.Salveaza(cale);
                        // The engine's cache is cleared after a direct save to disk.
                        RuleEngine.RuleEngineRunner.ClearCache();
                    }
                }
                // Only the open document passes its new key, so the reloaded list points at the
                // renamed file.
                ReincarcaFisiere(eDocument ? $"{LocFisierReguli.Sector}#{cale}".ToUpperInvariant() : null);
                ActualizeazaInsignele();
            }
            catch (Exception ex)
            {
                // If the rename succeeded but the description step failed, the file stays renamed
                // and the list is not reloaded here.
                MessageBox.Show(Window.GetWindow(this), rm.p.Traducere("rule_editor_redenumire_esuata", rm.p.EnglishProposal("Nu s-a putut redenumi fișierul: ")) + ex.Message, rm.p.Traducere("rule_editor_get_muied", rm.p.EnglishProposal("Reguli")),
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void StergeFisier(FisierReguliVM vm)
        {
            if (_folderSector == null || vm.Set == null) return;
            // Anything other than Yes, including closing the box, cancels the deletion.
            if (MessageBox.Show(Window.GetWindow(this), rm.p.Traducere("rule_editor_stergere_intrebare", rm.p.EnglishProposal("Ștergeți fișierul de reguli „")) + vm.Nume + rm.p.Traducere("rule_editor_stergere_intrebare_final", rm.p.EnglishProposal("”?")), rm.p.Traducere("rule_editor_get_muied", rm.p.EnglishProposal("Reguli")),
                    MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes)
                return;

            try
            {
                // A failure leaves the list and the open document untouched.
                SeturiReguli.Sterge(_folderSector, vm.Set);
            }
            catch (Exception ex)
            {
                MessageBox.Show(Window.GetWindow(this), rm.p.Traducere("rule_editor_stergere_esuata", rm.p.EnglishProposal("Nu s-a putut șterge fișierul: ")) + ex.Message, rm.p.Traducere("rule_editor_get_muied", rm.p.EnglishProposal("Reguli")),
                    MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            MessageManager.SendStatus(rm.p.Traducere("rule_editor_status_sters", rm.p.EnglishProposal("Fișierul „")) + vm.Nume + rm.p.Traducere("rule_editor_status_sters_final", rm.p.EnglishProposal("” a fost șters.")), Brushes.Yellow);
            // If the deleted file was open, its document is dropped before the reload so that no
            // stale entry stays selected.
            if (EsteDocument(vm.Set))
            {
                PierdeFisierul();
                _fisierVM = null;
            }
            // The list is rebuilt from disk, so the deleted file disappears from it.
            ReincarcaFisiere(null);

            // The next file prefers the first sector file, then any file.
            var urmator = _fisiere.FirstOrDefault(v => v.Loc == LocFisierReguli.Sector) ?? _fisiere.FirstOrDefault();
            // A replacement opens only when no document is open; deleting some other file leaves
            // the current document as it is.
            if (_fisierVM == null)
            {
                if (urmator != null)
                {
                    _fara = true;
                    listaFisiere.SelectedItem = urmator;
                    _fara = false;
                    DeschideDocument(urmator);
                    return;
                }
                // If no files remain, the editor is left empty.
                PierdeFisierul();
            }
        }

        // un fișier de reguli de oriunde devine fișier nou al sectorului
        private void ImportaFisier()
        {
            // The import is written into the sector folder, so it needs one.
            if (_folderSector == null) return;
            var dlg = new OpenFileDialog
            {
                Title = rm.p.Traducere("rule_editor_import_titlu", rm.p.EnglishProposal("Importă fișier de reguli")),
                Filter = rm.p.Traducere("rule_editor_filtru_reguli", rm.p.EnglishProposal("Fișiere de reguli (*.rulexml)|*.rulexml|Toate fișierele (*.*)|*.*"))
            };
            if (dlg.ShowDialog(Window.GetWindow(this)) != true) return;

            RuleEngine.FisierReguli fisier;
            string cale;
            try
            {
                // Reading and writing are caught separately, so the message tells which step
                // failed.
                fisier = RuleEngine.FisierReguli.Incarca(dlg.FileName);
            }
            catch (Exception ex)
            {
                MessageBox.Show(Window.GetWindow(this), rm.p.Traducere("rule_editor_import_citire_esuata", rm.p.EnglishProposal("Nu s-a putut citi fișierul: ")) + ex.Message, rm.p.Traducere("rule_editor_get_muied", rm.p.EnglishProposal("Reguli")),
                    MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            try
            {
                // The new name comes from NumeLiber, based on the chosen file's name without its
                // extension.
                cale = SeturiReguli.Creeaza(_folderSector,
                    SeturiReguli.NumeLiber(_folderSector, Path.GetFileNameWithoutExtension(dlg.FileName)), fisier);
            }
            catch (Exception ex)
            {
                MessageBox.Show(Window.GetWindow(this), rm.p.Traducere("rule_editor_import_esuat", rm.p.EnglishProposal("Nu s-a putut importa fișierul: ")) + ex.Message, rm.p.Traducere("rule_editor_get_muied", rm.p.EnglishProposal("Reguli")),
                    MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // copia importată poate înlocui originalul activ
            if (!string.IsNullOrWhiteSpace(fisier.CopieDupa))
            {
                // The original is looked up by the name stored in CopieDupa; a missing one asks
                // nothing.
                var original = Original(fisier.CopieDupa);
                // The question appears only when the original is active, and only Yes deactivates
                // it.
                if (original != null && original.Activ &&
                    MessageBox.Show(Window.GetWindow(this), rm.p.Traducere("rule_editor_import_dezactiveaza", rm.p.EnglishProposal("Fișierul importat este o copie a lui „")) + original.Nume + rm.p.Traducere("rule_editor_import_dezactiveaza_final", rm.p.EnglishProposal("”. Dezactivați originalul?")), rm.p.Traducere("rule_editor_get_muied", rm.p.EnglishProposal("Reguli")),
                        MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    SeturiReguli.SeteazaActiv(_folderSector, original, false);
            }

            MessageManager.SendStatus(rm.p.Traducere("rule_editor_status_importat", rm.p.EnglishProposal("Fișier importat: ")) + Path.GetFileName(cale), Brushes.LimeGreen);
            // Reloads the list and opens the imported copy, subject to pending changes of the
            // current document.
            ReincarcaSiSelecteazaReguli(LocFisierReguli.Sector, cale);
        }

        private void ExportaFisier(FisierReguliVM vm)
        {
            // The suggested name is the file's name plus the rule-file extension.
            var dlg = new SaveFileDialog
            {
                Title = rm.p.Traducere("rule_editor_export_titlu", rm.p.EnglishProposal("Salvează o copie a fișierului de reguli")),
                FileName = vm.Nume + SeturiReguli.Extensie,
                Filter = rm.p.Traducere("rule_editor_filtru_reguli_salvare", rm.p.EnglishProposal("Fișiere de reguli (*.rulexml)|*.rulexml"))
            };
            if (dlg.ShowDialog(Window.GetWindow(this)) != true) return;

            // The open document is saved from memory, so the copy holds unsaved edits; any other
            // file is rebuilt from its stored XML content.
            try
            {
                (vm == _fisierVM && _fisier != null ? _fisier : RuleEngine.FisierReguli.DinXml(vm.Set!.Continut!)).Salveaza(dlg.FileName);
                MessageManager.SendStatus(rm.p.Traducere("rule_editor_status_salvat", rm.p.EnglishProposal("Copie salvată: ")) + dlg.FileName, Brushes.LimeGreen);
            }
            catch (Exception ex)
            {
                MessageBox.Show(Window.GetWindow(this), rm.p.Traducere("rule_editor_export_esuat", rm.p.EnglishProposal("Nu s-a putut salva copia: ")) + ex.Message, rm.p.Traducere("rule_editor_get_muied", rm.p.EnglishProposal("Reguli")),
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        // un fișier din folderul sectorului se deschide ca atare; oricare altul intră
        // în lista fișierelor externe
        private void DeschideFisierExtern()
        {
            var dlg = new OpenFileDialog
            {
                Title = rm.p.Traducere("rule_editor_deschide_titlu", rm.p.EnglishProposal("Deschide fișier de reguli")),
                Filter = rm.p.Traducere("rule_editor_filtru_reguli", rm.p.EnglishProposal("Fișiere de reguli (*.rulexml)|*.rulexml|Toate fișierele (*.*)|*.*"))
            };
            if (dlg.ShowDialog(Window.GetWindow(this)) != true) return;

            // The full path makes the comparisons below and the external list independent of
            // relative forms.
            var cale = Path.GetFullPath(dlg.FileName);
            // A rule file lying directly in the sector folder is opened as a sector file. Anything
            // else, including files in its subfolders, goes into the external list.
            if (_folderSector != null &&
                string.Equals(Path.GetDirectoryName(cale), Path.GetFullPath(_folderSector), StringComparison.OrdinalIgnoreCase) &&
                cale.EndsWith(SeturiReguli.Extensie, StringComparison.OrdinalIgnoreCase))
            {
                ReincarcaSiSelecteazaReguli(LocFisierReguli.Sector, cale);
                return;
            }

            // The path is added only once, ignoring case; reopening an already listed file just
            // selects it.
            if (!_externe.Contains(cale, StringComparer.OrdinalIgnoreCase))
                _externe.Add(cale);
            ReincarcaSiSelecteazaReguli(LocFisierReguli.Extern, cale);
        }

        private void ScoateDinLista(FisierReguliVM vm)
        {
            // Removing the open file first asks about unsaved changes, and a refusal cancels the
            // removal.
            if (vm == _fisierVM && !PasePrinModificarile()) return;
            // Only the list of paths changes, and the file on disk is left alone.
            _externe.RemoveAll(c => string.Equals(c, vm.Cale, StringComparison.OrdinalIgnoreCase));
            // The open document is dropped before the reload so the removed entry is not reused.
            if (vm == _fisierVM)
            {
                PierdeFisierul();
                _fisierVM = null;
            }
            ReincarcaFisiere(null);

            // Unlike deletion, the fallback is simply the first file in the list, whatever its
            // location.
            if (_fisierVM == null)
            {
                var primul = _fisiere.FirstOrDefault();
                if (primul != null)
                {
                    _fara = true;
                    listaFisiere.SelectedItem = primul;
                    _fara = false;
                    DeschideDocument(primul);
                    return;
                }
                PierdeFisierul();
            }
        }

        private void DeschideInExplorer(string? cale)
        {
            try
            {
                // An existing file opens Explorer with that file selected. Otherwise the sector
                // folder opens. With neither, nothing happens.
                if (cale != null && File.Exists(cale))
                    Process.Start("explorer.exe", "/select,\"" + cale + "\"");
                else if (_folderSector != null)
                    Process.Start("explorer.exe", "\"" + _folderSector + "\"");
            }
            catch (Exception ex)
            {
                // Failures go to the status bar rather than a dialog.
                MessageManager.SendStatus(rm.p.Traducere("rule_editor_explorer_esuat", rm.p.EnglishProposal("Nu s-a putut deschide folderul: ")) + ex.Message, Brushes.Orange);
            }
        }

        // compară copia deschisă cu fișierul din care a fost făcută și aplică
        // diferențele alese
        private void ComparaCuOriginalul()
        {
            // Only a copy records a source name; for any other file, or with no file open, this
            // does nothing.
            var numeSursa = _fisier?.CopieDupa;
            if (numeSursa == null || numeSursa.Length <= 0) return;

            // A source that cannot be found, or whose content was not read, stops the comparison
            // with an information message.
            var continut = Original(numeSursa)?.Continut;
            if (continut == null)
            {
                MessageBox.Show(Window.GetWindow(this), rm.p.Traducere("rule_editor_original_lipsa", rm.p.EnglishProposal("Fișierul original „")) + numeSursa + rm.p.Traducere("rule_editor_original_lipsa_final", rm.p.EnglishProposal("” nu a fost găsit.")), rm.p.Traducere("rule_editor_get_muied", rm.p.EnglishProposal("Reguli")),
                    MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // The fingerprint of the original's current XML is compared with the one stored when
            // the copy was last marked up to date.
            var amprenta = SeturiReguli.Amprenta(continut);
            // An empty stored fingerprint means the copy was never marked, so no change in the
            // source is reported.
            bool sursaSchimbata = !string.IsNullOrWhiteSpace(_fisier!.AmprentaSursa) &&
                                  !string.Equals(amprenta, _fisier.AmprentaSursa, StringComparison.OrdinalIgnoreCase);
            // Differences are computed between the in-memory copy, edits included, and a freshly
            // parsed original.
            List<RuleEngine.DiferentaReguli> diferente = RuleEngine.ComparatieReguli.Compara(_fisier, RuleEngine.FisierReguli.DinXml(continut));
            // The dialog receives _modificabil, so for a read-only copy it can limit itself to
            // showing differences.
            var dlg = new ComparaReguliDialog(_fisierVM?.Nume ?? "", numeSursa, diferente, sursaSchimbata, _fisier.CopiatLa, _modificabil)
            {
                Owner = Window.GetWindow(this)
            };
            if (dlg.ShowDialog() != true) return;

            var alese = dlg.DiferenteAlese;
            // Marking is skipped when the fingerprint already matches, because it would change
            // nothing.
            bool marcheaza = dlg.MarcheazaLaZi && !string.Equals(amprenta, _fisier.AmprentaSursa, StringComparison.OrdinalIgnoreCase);
            // With nothing chosen and nothing to mark, the method returns before the undo memento
            // is taken and before the file is marked modified.
            if (alese.Count == 0 && !marcheaza) return;

            // The memento is taken before Aplica, so one undo reverts both the applied differences
            // and the fingerprint.
            MementoPentruSchimbarea(null);
            RuleEngine.ComparatieReguli.Aplica(alese);
            if (marcheaza)
                _fisier.AmprentaSursa = amprenta;
            // The tree is rebuilt because applied differences can change nodes, and the selected
            // node is passed back so it stays selected.
            ConstruiesteArbore(false, null, _selectat?.Nod);
            SeteazaModificat(true);
            ActualizeazaButoane();

            // With the default texts, zero differences reports only the marking; 1 gives "Aplicate
            // 1 diferență din original." and 3 gives "Aplicate 3 diferențe din original."
            string mesaj = alese.Count <= 0
                ? rm.p.Traducere("rule_editor_status_marcat_la_zi", rm.p.EnglishProposal("Copia a fost marcată la zi față de original."))
                : $"{rm.p.Traducere("rule_editor_status_aplicate", rm.p.EnglishProposal("Aplicate "))}{alese.Count} {(alese.Count == 1 ? rm.p.Traducere("rule_editor_status_diferenta", rm.p.EnglishProposal("diferență")) : rm.p.Traducere("rule_editor_status_diferente", rm.p.EnglishProposal("diferențe")))}{rm.p.Traducere("rule_editor_status_din_original", rm.p.EnglishProposal(" din original."))}";
            MessageManager.SendStatus(mesaj, Brushes.LimeGreen);
        }

        private static string CheieNod(string local, RuleEngine.NodRegula nod)
        {
            // RuntimeHelpers.GetHashCode ignores any GetHashCode override, so the key follows the
            // node instance rather than its contents.
            return $"{local}#{System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(nod)}";
        }
    }
}
