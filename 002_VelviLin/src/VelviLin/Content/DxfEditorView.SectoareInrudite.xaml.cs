/*
 * Connects the DXF editor to the shared group of related sectors held in
 * Sectoare.SectoareInrudite.Instance and manages the related drawings loaded beside the plan.
 * AbonareLaGrup hooks the group's change event and the application's Activated event, and installs
 * two callbacks on the group. DezabonareDeLaGrup undoes this. In between, group changes refresh
 * the sectors panel and reload references, while TrimiteDeseneleGrupului reports the plan's and
 * its related drawings' modified, loading and error state back to the group. The rest covers save
 * and reload with disk-conflict prompts, read-only mode, per-sector visibility and lock toggles,
 * the related-sector appearance, the drawing-sector selector and switching between the side
 * panels.
 */
using VelviLin.Core.DxfEditor;
using VelviLin.Helpers;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Sectoare = VelviLin.Core.Sectoare;

namespace VelviLin.Content
{
	/// <summary>
	///  Fereastra editorului de desene DXF.
	/// </summary>
	public partial class DxfEditorView : UserControl, IDocumentInFila
	{
		/// <summary>
		///  Abonarea la schimbările sectorului deschis.
		/// </summary>
		private void AbonareLaGrup()
		{
			// Only a non-standalone editor in Editor mode with a loaded document joins the group;
			// viewers and standalone windows return here without subscribing.
			if (_standalone || _vm.Mode != EditorMode.Editor || _vm.Document == null)
			{
				return;
			}
			// A null folder means the document does not sit in a sector folder, so there is no
			// group to follow.
			_folderSector = FolderulSectoruluiDocumentului();
			if (_folderSector == null)
			{
				return;
			}
			// The flag makes repeated calls safe: without it each call would add the handlers
			// again, and every group change or activation would be handled once per call.
			if (!_abonatLaGrup)
			{
				Sectoare.SectoareInrudite.Instance.Schimbat += LaSchimbareaGrupului;
				if (Application.Current != null)
				{
					Application.Current.Activated += LaActivareaAplicatiei;
				}
				_abonatLaGrup = true;
			}
			// El e singurul căruia i se pot cere modificările salvate înainte de a fi golit.
			Sectoare.SectoareInrudite.Instance.InainteDeScoatere = PoateIesiDinPlansa;
			// Both callbacks are assigned rather than added, so the last editor to subscribe
			// replaces any earlier one; DezabonareDeLaGrup clears them only if they still point at
			// this instance.
			Sectoare.SectoareInrudite.Instance.ReincarcaDesenul = ReincarcaDesenInrudit;
			ActualizeazaPanoulSectoare();
			// The reference load is started without being awaited, so subscription returns before
			// the related drawings are in.
			_ = IncarcaReferinte();
		}

		/// <summary>
		///  Dezabonarea de la grupul sectorului.
		/// </summary>
		private void DezabonareDeLaGrup()
		{
			// Unsubscribing twice, or without having subscribed, does nothing.
			if (!_abonatLaGrup)
			{
				return;
			}
			Sectoare.SectoareInrudite.Instance.Schimbat -= LaSchimbareaGrupului;
			if (Application.Current != null)
			{
				Application.Current.Activated -= LaActivareaAplicatiei;
			}
			_abonatLaGrup = false;
			lstSectoare.ItemsSource = null;
			var grup = Sectoare.SectoareInrudite.Instance;
			// Delegate.Target is compared with this editor so that closing one editor does not
			// remove callbacks that another editor installed after it.
			if (grup.InainteDeScoatere?.Target == this)
			{
				grup.InainteDeScoatere = null;
			}
			if (grup.ReincarcaDesenul?.Target == this)
			{
				grup.ReincarcaDesenul = null;
			}
			// If the group still points at this editor's sector, it is told there is no open plan,
			// nothing modified and no drawings, mirroring the call in TrimiteDeseneleGrupului with
			// cleared values.
			if (Sectoare.InfoSector.AcelasiFolder(grup.SectorCurent, _folderSector))
			{
				grup.ActualizeazaDesene(false, false, []);
			}
			// With the folder cleared, TrimiteDeseneleGrupului stops reporting and
			// ActualizeazaPanoulSectoare hides the sectors button.
			_folderSector = null;
		}

		/// <summary>
		///  Se întâmplă când grupul se schimbă.
		/// </summary>
		private void LaSchimbareaGrupului()
		{
			ActualizeazaPanoulSectoare();
			_ = IncarcaReferinte();
		}

		/// <summary>
		///  Reîmprospătează ce ține de sectorul plansei.
		/// </summary>
		private void LaSchimbareaSectorului()
		{
			// The label is read only for a sector plan; if InfoSector.Citeste returns null, the
			// label stays null and the cursor indicator falls back to the generic text.
			_etichetaPlansa = EstePlansaSectorului ? Sectoare.InfoSector.Citeste(_folderSector)?.Eticheta : null;
			LeagaParcelele();
			TrimiteDeseneleGrupului();
			ActualizeazaPanoulSectoare();
			ActualizeazaSelectorulSector();
			// StareSchimbata is raised last, after the panel and selector are refreshed, so
			// listeners see the new sector state.
			StareSchimbata?.Invoke();
		}

		/// <summary>
		/// Each time the application regains focus, a reload from disk is started without being
		/// awaited.
		/// </summary>
		private void LaActivareaAplicatiei(object sender, EventArgs e) => _ = ReincarcaDeLaDiscAsync();

		/// <summary>
		///  Trimite grupului desenele rude ale plansei.
		/// </summary>
		private void TrimiteDeseneleGrupului()
		{
			// Only the editor whose folder is the group's current sector reports its drawings, so
			// editors on other sectors cannot overwrite that list.
			if (_folderSector == null || !Sectoare.InfoSector.AcelasiFolder(Sectoare.SectoareInrudite.Instance.SectorCurent, _folderSector))
			{
				return;
			}
			// Each drawing goes as (folder, modified, error): loaded ones with their modified flag,
			// those still loading unmodified, and failed ones with their error text.
			var refs = _vm.Referinte.Select(r => (r.Folder, r.IsModified, (string)null))
				.Concat(_seIncarca.Select(f => (f, false, (string)null)))
				.Concat(_eroriInrudite.Select(e => (e.Key, false, e.Value)))
				.ToList();
			// The first argument says a plan is open, and the second carries the plan's own
			// unsaved flag beside the per-drawing list.
			Sectoare.SectoareInrudite.Instance.ActualizeazaDesene(true, _vm.IsModified, refs);
		}

		/// <summary>
		///  Reîncărcarea unuia dintre desenele rude, când acesta s-a salvat din afară.
		/// </summary>
		private void ReincarcaDesenInrudit(string folder)
		{
			// A folder with no loaded reference may be one that failed before, so its stored error
			// is dropped and all references are loaded again, which lets the load be retried.
			var referinta = _vm.Referinta(folder);
			if (referinta == null)
			{
				_eroriInrudite.Remove(folder);
				_ = IncarcaReferinte();
				return;
			}
			// A drawing with unsaved edits is replaced only on an explicit Yes; No or closing the
			// box keeps the in-memory edits.
			if (referinta.IsModified && StwMessageBox(string.Format(LocalizedStrings.Sectoare_InruditeneRefresh, referinta.Titlu), LocalizedStrings.Sectoare_Inrudite,
					MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes)
			{
				return;
			}
			ReincarcaReferinta(referinta);
		}

		/// <summary>Citește desenul salvat și îl pune în locul celui din viewmodel.</summary>
		private bool ReincarcaReferinta(SectorReferit referinta)
		{
			try
			{
				// The disk stamp is taken first and handed to InlocuiesteDesenul together with the
				// freshly loaded drawing.
				var data = DxfEditorViewModel.StampDisc(referinta.CaleDxf);
				_vm.InlocuiesteDesenul(referinta, DxfFisier.Incarca(referinta.CaleDxf), data);
				// The canvas is redrawn so the replaced drawing shows at once.
				DesenCVM();
				MessageManager.SendStatus(string.Format(LocalizedStrings.SectoareInrudite_Refreshed, referinta.Titlu), System.Windows.Media.Brushes.Yellow);
				return true;
			}
			catch (Exception ex)
			{
				// If loading throws, InlocuiesteDesenul is never reached, so the previous drawing
				// stays in place and only a red status is shown.
				MessageManager.SendStatus(string.Format(LocalizedStrings.SectoareInrudite_RefreshFailed, referinta.Titlu, ex.Message), System.Windows.Media.Brushes.Red);
				return false;
			}
		}

		/// <summary>
		///  Întrebăm ce facem cu un desen schimbat pe disc: îl suprascriem, îl reîncărcăm sau renunțăm.
		/// </summary>
		private OptiuneConflict IntreabaPlansaDeDisc(string nume)
		{
			var raspuns = StwMessageBox($"{nume}{LocalizedStrings.Sectoare_ModificatPeDisc}", LocalizedStrings.Sectoare_Inrudite,
				MessageBoxButton.YesNoCancel, MessageBoxImage.Warning);
			// Yes maps to overwrite and No to reload; Cancel or closing the box maps to cancel.
			return raspuns == MessageBoxResult.Yes ? OptiuneConflict.Suprascrie : raspuns == MessageBoxResult.No ? OptiuneConflict.Reincarca : OptiuneConflict.Anuleaza;
		}

		/// <summary>Salvează un desen rudă. Întoarce <c>false</c> dacă nu s-a salvat.</summary>
		private bool SalveazaReferinta(SectorReferit referinta)
		{
			// The conflict prompt appears only when the file changed on disk. Choosing to
			// overwrite falls through the switch to the save below, while reload and cancel both
			// return false because nothing was written.
			if (referinta.SchimbatPeDisc)
			{
				switch (IntreabaPlansaDeDisc(referinta.Titlu))
				{
					case OptiuneConflict.Reincarca:
						ReincarcaReferinta(referinta);
						return false;
					case OptiuneConflict.Anuleaza:
						return false;
				}
			}
			try
			{
				// The save result is passed to AvertizareSnap, whose text is appended to the green
				// status line.
				var rezultat = _vm.SalveazaReferinta(referinta);
				MessageManager.SendStatus($"{string.Format(LocalizedStrings.Sectoare_Inrudite, referinta.Titlu)} - {referinta.CaleDxf}{LocalizedStrings.Sectoare_GabaritSalvat}" + AvertizareSnap(rezultat), System.Windows.Media.Brushes.Green);
				// DesenInruditSalvat fires with the DXF path only after a successful save, never
				// on conflict or error.
				DesenInruditSalvat?.Invoke(referinta.CaleDxf);
				return true;
			}
			catch (Exception ex)
			{
				// Save errors go to AnuntaEroareEditor and the method reports false.
				AnuntaEroareEditor(ex);
				return false;
			}
		}

		/// <summary>
		///  Întreabă, pentru fiecare desen rudă modificat, dacă se salvează.
		///  Întoarce <c>false</c> dacă s-a renunțat.
		/// </summary>
		private bool SalveazaReferinteleModificate()
		{
			// ToList fixes the set of modified drawings before any prompt, so the loop works over
			// a stable list even if saving or reloading changes Referinte.
			foreach (var referinta in _vm.Referinte.Where(r => r.IsModified).ToList())
			{
				var raspuns = StwMessageBox($"{referinta.Titlu}{LocalizedStrings.Sectoare_GabaritModificatNesalvat}{referinta.CaleDxf}", LocalizedStrings.Sectoare_Inrudite,
					MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
				// Cancel stops at this drawing and leaves any remaining ones unasked; No leaves
				// this drawing modified and moves on; Yes tries to save it and then continues.
				if (raspuns == MessageBoxResult.Cancel)
				{
					return false;
				}
				if (raspuns == MessageBoxResult.Yes)
				{
					SalveazaReferinta(referinta);
				}
			}
			return true;
		}

		/// <summary>
		///  Întreabă dacă se salvează desenul rudă modificat înainte de a fi scos.
		/// </summary>
		public bool PoateIesiDinPlansa(string folder)
		{
			// Installed as the group's InainteDeScoatere: a folder that is not loaded, or whose
			// drawing has no unsaved edits, may leave without a prompt.
			var referinta = _vm.Referinta(folder);
			if (referinta == null || !referinta.IsModified)
			{
				return true;
			}
			switch (StwMessageBox($"{referinta.Titlu}{LocalizedStrings.Sectoare_GabaristModificatIeie}", LocalizedStrings.Sectoare_Ca7,
					MessageBoxButton.YesNoCancel, MessageBoxImage.Question))
			{
				// Yes lets the drawing leave only if the save succeeds, so a conflict cancel or a
				// save error keeps it.
				case MessageBoxResult.Yes:
					return SalveazaReferinta(referinta);
				case MessageBoxResult.No:
					// No clears the modified flag so the edits are dropped without asking again.
					referinta.IsModified = false;
					return true;
				// Cancel or closing the box blocks the removal.
				default:
					return false;
			}
		}

		/// <summary>
		///  Salvează ce e de salvat. Întoarce <c>false</c> dacă s-a renunțat.
		/// </summary>
		public bool SalveazaPentruReferire() => Salveaza();

		/// <summary>
		///  Trece în citire: desenul se vede, dar nu se poate modifica.
		/// </summary>
		public void TreceInCitire(string motiv)
		{
			// The reason is updated even when the editor is already a viewer, and StareSchimbata
			// fires in either case.
			MotivCitire = motiv;
			if (_vm.Mode != EditorMode.Viewer)
			{
				_vm.Mode = EditorMode.Viewer;
				AplicaModul(EditorMode.Viewer);
			}
			StareSchimbata?.Invoke();
		}

		/// <summary>
		///  Ne întoarcem din citire.
		/// </summary>
		public void RevinoDinCitire()
		{
			// A null reason means the editor was not put into read-only mode through
			// TreceInCitire, so there is nothing to undo.
			if (MotivCitire == null)
			{
				return;
			}
			MotivCitire = null;
			// Only a standalone editor switches back to Editor mode; otherwise only the reason is
			// cleared and the mode stays as it is.
			if (_standalone && _vm.Mode == EditorMode.Viewer)
			{
				_vm.Mode = EditorMode.Editor;
				AplicaModul(EditorMode.Editor);
			}
			StareSchimbata?.Invoke();
		}

		/// <summary>
		///  Arată sau ascunde un sector înrudit.
		/// </summary>
		private void ComutaVizibilSector_Click(object sender, RoutedEventArgs e)
		{
			// Each panel row's button carries its SectorReferit in Tag; any other sender is
			// ignored.
			var sector = (sender as FrameworkElement)?.Tag as SectorReferit;
			if (sector == null)
			{
				return;
			}
			sector.Vizibil = !sector.Vizibil;
			// The new visibility is saved through StareSectoareInrudite.Retine.
			StareSectoareInrudite.Retine(sector);
			if (!sector.Vizibil)
			{
				// Hiding a sector deselects only its measurements and its texts that have an
				// anchor, matched by the folder of each entity's layer reference; other kinds of
				// entities keep their selection.
				foreach (var entitate in _vm.Entities.Where(en => Sectoare.InfoSector.AcelasiFolder(en.Layer.Referinta?.Folder, sector.Folder) && (en.Kind == EditorEntityKind.Measurement || en.Kind == EditorEntityKind.Text && en.TextAnchor != null)))
				{
					entitate.IsSelected = false;
				}
			}
			// Selection and reference change notices go out and the canvas is redrawn even when
			// nothing was deselected.
			_vm.NotifySelectionChanged();
			_vm.AnuntaReferinteSchimbate();
			DesenCVM();
		}

		/// <summary>
		///  Blochează sau deblochează un sector înrudit.
		/// </summary>
		private void ComutaBlocareSector_Click(object sender, RoutedEventArgs e)
		{
			var sector = (sender as FrameworkElement)?.Tag as SectorReferit;
			if (sector == null)
			{
				return;
			}
			// The lock toggle is saved the same way as visibility.
			sector.Blocat = !sector.Blocat;
			StareSectoareInrudite.Retine(sector);
			if (sector.Blocat)
			{
				// Locking deselects every entity of the sector, of any kind, which is wider than
				// the filter used when hiding.
				foreach (var entitate in _vm.Entities.Where(en => Sectoare.InfoSector.AcelasiFolder(en.Layer.Referinta?.Folder, sector.Folder)))
				{
					entitate.IsSelected = false;
				}
			}
			_vm.NotifySelectionChanged();
			_vm.AnuntaReferinteSchimbate();
			DesenCVM();
			// The yellow status text depends on whether the sector was locked or unlocked.
			MessageManager.SendStatus(sector.Blocat ? $"{sector.Titlu}{LocalizedStrings.Sectoare_gloriile}" : $"{sector.Titlu}{LocalizedStrings.Sectoare_Inrudite_Rem}", System.Windows.Media.Brushes.Yellow);
		}

		/// <summary>Deschide meniul de înrudire.</summary>
		private void Inrudire_Click(object sender, RoutedEventArgs e)
		{
			if (sender is FrameworkElement element)
			{
				MeniuSectoareInrudite.ArataMeniulDeInrudire(element);
			}
		}

		/// <summary>
		///  Clic-ul drept pe un rând din panou: meniul membrului grupului.
		/// </summary>
		private void RandSectorGrup_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
		{
			// The row's DataContext must be a RandSectorGrup; right-clicks on anything else fall
			// through untouched.
			if (sender is not FrameworkElement element || element.DataContext is not RandSectorGrup rand)
			{
				return;
			}
			Sectoare.MembruGrup membru = rand.Membru;
			// Marking the event handled before opening the member menu stops other right-click
			// handling from running for the same click.
			e.Handled = true;
			MeniuSectoareInrudite.ArataMeniulMembrului(element, membru);
		}

		/// <summary>
		///  Panoul cu sectoarele din grup.
		/// </summary>
		private void ActualizeazaPanoulSectoare()
		{
			// The sectors panel belongs only to the plan of the group's current sector; for any
			// other document, the button is collapsed.
			var plansa = EstePlansaSectorului && Sectoare.InfoSector.AcelasiFolder(Sectoare.SectoareInrudite.Instance.SectorCurent, _folderSector);
			btnShowSectoare.Visibility = plansa ? Visibility.Visible : Visibility.Collapsed;
			if (!plansa)
			{
				// If the sectors panel was open when it no longer applies, the layers panel is
				// opened in its place so the side area shows something.
				if (panelSectoare.Visibility == Visibility.Visible)
				{
					ArataPanoul(panelLayers);
				}
				return;
			}
			var grup = Sectoare.SectoareInrudite.Instance;
			// RandPentruMembru builds one row per group member, materialised into a list for the
			// ItemsSource.
			lstSectoare.ItemsSource = grup.Toate.Select<Sectoare.MembruGrup, RandSectorGrup>(RandPentruMembru).ToList();
			// An empty group shows the placeholder text, and the appearance row is shown only when
			// there are related sectors.
			txtSectoareGol.Visibility = grup.AreRude ? Visibility.Collapsed : Visibility.Visible;
			randAspectInrudite.Visibility = grup.AreRude ? Visibility.Visible : Visibility.Collapsed;
		}

		/// <summary>Layerele sectoarelor rude, în panoul de prop.</summary>
		private void ActualizeazaLayereleRude()
		{
			// Only layers that belong to a related sector, meaning those with a non-null
			// Referinta, are grouped for the properties panel.
			var rude = LayerInRude.Grupeaza(_vm.Layers.Where(layer => layer.Referinta != null));
			lstLayereRude.ItemsSource = rude;
			titluLayereRude.Visibility = rude.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
		}

		/// <summary>Aspectul sectoarelor rude, la punerea lor în scenă.</summary>
		private void AplicaAspectulInrudite()
		{
			var aspect = StareSectoareInrudite.CitesteAspectul();
			// The flag is raised while the controls are set, so the slider's change handler does
			// not store back the appearance that is being applied.
			_aplicAspectul = true;
			sliderEstompareInrudite.Value = aspect.Estompare;
			chkConturSector.IsChecked = aspect.Contur;
			_aplicAspectul = false;
			// The renderer is set directly as well, because the slider handler returns early while
			// the renderer or label is still null.
			_renderer.EstompareReferinte = aspect.Estompare;
			_renderer.ArataConturSector = aspect.Contur;
			// For example, 0.35 shows as 35%. Math.Round rounds halves to even, so 0.125 shows as
			// 12%, not 13%.
			txtEstompareInrudite.Text = $"{Math.Round(aspect.Estompare * 100)}%";
		}

		/// <summary>Reține aspectul sectoarelor rude.</summary>
		private void RetineAspectulInrudite() => StareSectoareInrudite.RetineAspectul(new StareSectoareInrudite.Aspect
		{
			Estompare = _renderer.EstompareReferinte,
			Contur = _renderer.ArataConturSector
		});

		/// <summary>Estomparea sectoarelor rude, schimbată din panou.</summary>
		private void SliderEstompareInrudite_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			// The slider can fire during initialisation before the renderer or the label exists,
			// so those events are dropped.
			if (_renderer == null || txtEstompareInrudite == null)
			{
				return;
			}
			_renderer.EstompareReferinte = e.NewValue;
			txtEstompareInrudite.Text = $"{Math.Round(e.NewValue * 100)}%";
			DesenCVM();
			// Only user changes are stored; values set by AplicaAspectulInrudite are not saved
			// back.
			if (!_aplicAspectul)
			{
				RetineAspectulInrudite();
			}
		}

		/// <summary>Conturul sectorului, schimbat din panou.</summary>
		private void ChkConturSector_Changed(object sender, RoutedEventArgs e)
		{
			// IsChecked is nullable, and the indeterminate state counts as unchecked.
			_renderer.ArataConturSector = chkConturSector.IsChecked == true;
			DesenCVM();
			RetineAspectulInrudite();
		}

		/// <summary>
		///  Arată sectorul de sub cursor.
		/// </summary>
		private void ActualizeazaSectorulCursorului(EditorEntity? entitatea)
		{
			// The cursor indicator appears only in Editor mode and only when at least one related
			// sector is visible.
			bool exista = _vm.Mode == EditorMode.Editor && _vm.Referinte.Any(r => r.Vizibil);
			if (exista && _vm.SectorulDeLa(_cursorScreen, entitatea, out var sector))
			{
				// A null sector means the cursor is over the plan itself, whose label falls back
				// to a generic text when _etichetaPlansa is null; for a related sector, a locked
				// marker is added when it is locked.
				txtSectorCursor.Text = sector == null
					? (_etichetaPlansa ?? LocalizedStrings.Sectoare_Inrudite_Crabbie) + LocalizedStrings.Sectoare_Inrudite_CursorEnvy
					: sector.Titlu + LocalizedStrings.Sectoare_Inrudite_CursorSector + (sector.Blocat ? LocalizedStrings.Sectoare_Inrudite_CursorBlocat : LocalizedStrings.Sectoare_gol) + LocalizedStrings.Sectoare_sufix;
				// The colour is bound by resource key and switches with the plan or sector case.
				txtSectorCursor.SetResourceReference(TextBlock.ForegroundProperty, sector == null ? LocalizedStrings.Topo_Importat : LocalizedStrings.Sectoare_Inrudite_CursorCuloare);
				txtSectorCursor.Visibility = Visibility.Visible;
				sepSectorCursor.Visibility = Visibility.Visible;
				return;
			}
			txtSectorCursor.Visibility = Visibility.Collapsed;
			sepSectorCursor.Visibility = Visibility.Collapsed;
		}

		/// <summary>
		///  Selectorul sectorului în care se desenează.
		/// </summary>
		private void ActualizeazaSelectorulSector()
		{
			// The selector appears only in Editor mode with at least one related drawing loaded.
			bool vizibil = _vm.Mode == EditorMode.Editor && _vm.Referinte.Count > 0;
			lblSectorDesen.Visibility = vizibil ? Visibility.Visible : Visibility.Collapsed;
			cmbSectorDesen.Visibility = vizibil ? Visibility.Visible : Visibility.Collapsed;
			if (!vizibil)
			{
				// _refacSelectorul is raised around every programmatic ItemsSource or selection
				// change, so CmbSectorDesen_SelectionChanged ignores them and leaves the active
				// layer alone.
				_refacSelectorul = true;
				cmbSectorDesen.ItemsSource = null;
				_refacSelectorul = false;
				return;
			}
			var scurt = SectorScurt;
			// The first option has a null sector and stands for the plan; its text gains the short
			// sector name when SectorScurt is not null.
			var optiuni = new System.Collections.Generic.List<OptiuneSelector>
			{
				new(null, LocalizedStrings.Sectoare_Inrudite_Crabbie + (scurt != null ? LocalizedStrings.Sectoare_prefix + scurt + LocalizedStrings.Sectoare_sufix : LocalizedStrings.Sectoare_gol))
			};
			optiuni.AddRange(_vm.Referinte.Select(r => new OptiuneSelector(r, r.Titlu)));
			_refacSelectorul = true;
			cmbSectorDesen.ItemsSource = optiuni;
			// The option for the active layer's sector is preselected, with the plan option as the
			// fallback.
			cmbSectorDesen.SelectedItem = optiuni.FirstOrDefault(EsteSectorulLayeruluiActiv) ?? optiuni[0];
			_refacSelectorul = false;
		}

		/// <summary>Sectorul în care se desenează, ales din selector.</summary>
		private void CmbSectorDesen_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (_refacSelectorul || cmbSectorDesen.SelectedItem is not OptiuneSelector optiune)
			{
				return;
			}
			var layer = _vm.ActiveLayer;
			string eticheta;
			if (layer == null)
			{
				eticheta = null;
			}
			else if (layer.Referinta != null)
			{
				// A related sector's layer name is its prefix, one separator character and the
				// label. For example, prefix "A" and name "A_Ax" give "Ax".
				eticheta = layer.Name.Substring(layer.Referinta.Prefix.Length + 1);
			}
			else
			{
				eticheta = layer.Name;
			}
			var ale = _vm.LayereleSectorului(optiune.Sector).ToList();
			// The layer with the same label in the chosen sector becomes active, otherwise that
			// sector's first layer, or null if the sector has none.
			_vm.ActiveLayer = ale.FirstOrDefault(x => x.Name == eticheta) ?? ale.FirstOrDefault();
			ActualizeazaSelectorulLayerActiv();
			var sector = optiune.Sector;
			// Choosing a locked sector is allowed but produces an orange warning.
			if (sector != null && sector.Blocat)
			{
				MessageManager.SendStatus($"{sector.Titlu}{LocalizedStrings.Sectoare_Inrudite_Crabb}", System.Windows.Media.Brushes.Orange);
			}
		}

		/// <summary>
		///  Se desenează doar într-un sector vizibil și neblocat.
		/// </summary>
		private bool PoateDesenaInSectorulActiv(out SectorReferit? sectorul)
		{
			// Plan layers have no Referinta and always pass; a related sector passes only if it is
			// visible and unlocked.
			sectorul = _vm.ActiveLayer?.Referinta;
			if (sectorul != null && (sectorul.Blocat || !sectorul.Vizibil))
			{
				MessageManager.SendStatus($"{sectorul.Titlu}{LocalizedStrings.Sectoare_Inrudite_Crabbo}" +
					$"{(sectorul.Blocat ? LocalizedStrings.Sectoare_Good : LocalizedStrings.Sectoare_Br)}{LocalizedStrings.Sectoare_Inrudite_CrabboSfarsit}", System.Windows.Media.Brushes.Orange);
				return false;
			}
			return true;
		}

		/// <summary>
		///  Panoul de layere.
		/// </summary>
		private void BtnShowLayers_Click(object sender, RoutedEventArgs e) => ArataPanoul(panelLayers);

		/// <summary>
		///  Panoul de prop.
		/// </summary>
		private void BtnShowProperties_Click(object sender, RoutedEventArgs e) => ArataPanoul(panelProperties);

		/// <summary>
		///  Panoul cu sectoare.
		/// </summary>
		private void BtnShowSectoare_Click(object sender, RoutedEventArgs e) => ArataPanoul(panelSectoare);

		private void ArataPanoul(FrameworkElement panel)
		{
			// Exactly one of the three panels is shown and its toggle button checked; any other
			// element hides all three.
			panelLayers.Visibility = panel == panelLayers ? Visibility.Visible : Visibility.Collapsed;
			panelProperties.Visibility = panel == panelProperties ? Visibility.Visible : Visibility.Collapsed;
			panelSectoare.Visibility = panel == panelSectoare ? Visibility.Visible : Visibility.Collapsed;
			btnShowLayers.IsChecked = panel == panelLayers;
			btnShowProperties.IsChecked = panel == panelProperties;
			btnShowSectoare.IsChecked = panel == panelSectoare;
		}

		/// <summary>
		///  Alegerea uneltei.
		/// </summary>
		private void BtnSelectare_Click(object sender, RoutedEventArgs e) => AlegeUnealta(EditorToolType.Select);
		private void BtnPolilinie_Click(object sender, RoutedEventArgs e) => AlegeUnealta(EditorToolType.DrawPolyline);
		private void BtnLinie_Click(object sender, RoutedEventArgs e) => AlegeUnealta(EditorToolType.DrawLine);
		private void BtnText_Click(object sender, RoutedEventArgs e) => AlegeUnealta(EditorToolType.DrawText);
		private void BtnMasurare_Click(object sender, RoutedEventArgs e) => AlegeUnealta(EditorToolType.Measure);
		private void BtnTarlaBalancer_Click(object sender, RoutedEventArgs e) => AlegeUnealta(EditorToolType.TarlaBalancer);

		/// <summary>
		///  Deschide sau închide lista de unelte.
		/// </summary>
		private void BtnUnelte_Click(object sender, RoutedEventArgs e) => popupUnelte.IsOpen = !popupUnelte.IsOpen;

		/// <summary>
		///  Un clic în lista de unelte o închide, mai puțin pe casetele de bifare.
		/// </summary>
		private void ListaUnelte_Click(object sender, RoutedEventArgs e)
		{
			// Clicks that come from a CheckBox leave the list open, so an option can be toggled
			// without reopening it.
			if (e.OriginalSource is not CheckBox)
			{
				popupUnelte.IsOpen = false;
			}
		}

		/// <summary>
		///  Event handler-ul pentru salvare.
		/// </summary>
		private void BtnSalveaza_Click(object sender, RoutedEventArgs e) => Salveaza();

		/// <summary>
		///  Event handler-ul pentru salvare ca.
		/// </summary>
		private void BtnSalveazaCa_Click(object sender, RoutedEventArgs e) => SalveazaDxfCa();

		/// <summary>
		///  Salvare.
		/// </summary>
		private bool Salveaza()
		{
			// The plan is saved first, and a failure or cancel there returns false before any
			// related drawing is offered.
			if (!SalveazaPlansa())
			{
				return false;
			}
			// Related drawings are offered for saving next, and the method reports true because
			// the plan itself was saved.
			SalveazaReferinteleModificate();
			return true;
		}

		/// <summary>
		///  Salvarea fără "salvare ca".
		/// </summary>
		private bool SalveazaPlansa()
		{
			// When _caleDwg is set, saving goes through the save-as path instead.
			if (_caleDwg != null)
			{
				return SalveazaDxfCa();
			}
			// The disk-conflict prompt applies only in Editor mode; overwrite falls through to
			// SaveDxf.
			if (_vm.Mode == EditorMode.Editor && _vm.PlansaSchimbataPeDisc)
			{
				switch (IntreabaPlansaDeDisc(NumeDocument))
				{
					case OptiuneConflict.Reincarca:
						// Reloading the plan counts as not saved.
						ReincarcaPlansa(false);
						return false;
					case OptiuneConflict.Anuleaza:
						return false;
				}
			}
			try
			{
				var rezultat = _vm.SaveDxf();
				// A null result from SaveDxf means nothing was written, and the method returns
				// false without a status message.
				if (rezultat == null)
				{
					return false;
				}
				MessageManager.SendStatus(string.Format(LocalizedStrings.Sectoare_Inrudite_SalvgabaritText, NumeDocument) + AvertizareSnap(rezultat), System.Windows.Media.Brushes.Green);
				return true;
			}
			catch (Exception ex)
			{
				// Any exception from saving is reported through AnuntaEroareEditor and counts as
				// not saved.
				AnuntaEroareEditor(ex);
				return false;
			}
		}
	}
}
