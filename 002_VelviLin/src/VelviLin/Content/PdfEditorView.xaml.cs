/*
 * Drives the annotation properties panel of a PDF editing view and the stamp and signature helpers
 * that sit beside it. ActualizeazaPanouri decides which style groups to show, either from the
 * selected annotations or from the current drawing tool, and fills the controls from one reference
 * style. Each control handler sends its value through ModificaProprietati, which writes it either
 * onto the selection or into the tool's default style and then refreshes the panel. The field
 * _actualizareProprietati is raised while controls are being filled, so the handlers that fire
 * during filling return without writing anything back. Colour pickers and the stamp menu are built
 * in code each time they open, and signatures are stored as files in a per-user folder.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using VelviLin.Core;
using VelviLin.Core.PdfEditor;
using VelviLin.Core.PdfEditor.Adnotari;

namespace VelviLin.Content
{
    public partial class PdfEditorView : UserControl, IDocumentInFila
    {
        /// <summary>Actualizează panoul de proprietăți după selecție sau după unealta curentă.</summary>
        private void ActualizeazaPanouri()
        {
            // Each entry of the selection is a pair whose Item2 is the annotation itself; the
            // delete button is enabled only when at least one is selected.
            var selectie = vizualizator.SelectieAdnotari;
            btnStergeAdnotarea.IsEnabled = selectie.Count > 0;

            StilAdnotare valori = null;
            TipAdnotare? tip;
            string antet;

            if (selectie.Count > 0)
            {
                var tipuri = selectie.Select(p => p.Item2.Tip).Distinct().ToList();
                // A single shared type is kept; mixed types, for example an arrow and a text box,
                // give null, which later hides the type-specific groups.
                tip = tipuri.Count == 1 ? tipuri[0] : null;
                // Stilul primei adnotații selectate devine referința afișată.
                var prima = selectie[0].Item2;
                valori = new StilAdnotare
                {
                    Culoare = prima.Culoare, Umplere = prima.Umplere, CuloareChenar = prima.CuloareChenar,
                    Grosime = prima.Grosime, Opacitate = prima.Opacitate, Font = prima.Font,
                    MarimeFont = prima.MarimeFont, Aldin = prima.Aldin, Cursiv = prima.Cursiv,
                    Aliniere = prima.Aliniere
                };
                // One annotation gives its type name plus the properties suffix; three give "3"
                // plus the selected-annotations suffix.
                antet = selectie.Count == 1
                    ? Adnotare.Nume(prima.Tip) + PdfCore.SufixProprietati
                    : $"{selectie.Count}" + PdfCore.SufixAdnotariSelectate;
                // The `is ... or ...` pattern binds tighter than &&, so this reads as "exactly one
                // selected and it is an arrow or a figure".
                txtSfatAdnotare.Text = selectie.Count == 1 && prima.Tip is TipAdnotare.Sageata or TipAdnotare.Figura
                    ? PdfCore.TextEditareForma
                    : PdfCore.TextSeAplicaTuturor;
            }
            else if (vizualizator.Unealta == UneltaAdnotare.Plasare)
            {
                // Placement tool with nothing selected: tip and valori stay null, so every group
                // collapses and the method returns before filling any control.
                tip = null;
                antet = PdfCore.TextNicioSelectie;
                txtSfatAdnotare.Text = TextSfatUnealta(UneltaAdnotare.Plasare);
            }
            else
            {
                // Another tool is active: its annotation type and its stored default style drive
                // the panel; a tool with no type shows the no-selection header.
                tip = TipDinUnealta(_unealta);
                valori = StilCurent(_unealta);
                antet = tip.HasValue ? $"{NumeUnealta(_unealta)}{PdfCore.SufixProprietati}" : PdfCore.TextNicioSelectie;
                txtSfatAdnotare.Text = TextSfatUnealta(_unealta);
            }

            txtProprietatiPentru.Text = antet;
            // True only when something is selected but the types differ; colour and opacity stay
            // visible then, since those two groups ignore the type.
            bool tipuriAmestecate = selectie.Count > 0 && !tip.HasValue;
            grupCuloare.Visibility = tipuriAmestecate || (tip.HasValue && AreCuloare(tip.Value))
                ? Visibility.Visible : Visibility.Collapsed;
            grupUmplere.Visibility = tip.HasValue && AreUmplere(tip.Value)
                ? Visibility.Visible : Visibility.Collapsed;
            // Comparing a null nullable enum with a value gives false, so these groups collapse
            // when no single type is known.
            grupChenar.Visibility = tip == TipAdnotare.CasetaText ? Visibility.Visible : Visibility.Collapsed;
            grupGrosime.Visibility = tip.HasValue && AreGrosime(tip.Value)
                ? Visibility.Visible : Visibility.Collapsed;
            grupOpacitate.Visibility = tipuriAmestecate || (tip.HasValue && AreOpacitate(tip.Value))
                ? Visibility.Visible : Visibility.Collapsed;
            grupFont.Visibility = tip.HasValue && AreFont(tip.Value)
                ? Visibility.Visible : Visibility.Collapsed;
            cmbMarimeFont.Visibility = tip == TipAdnotare.CasetaText ? Visibility.Visible : Visibility.Collapsed;
            grupAliniere.Visibility = tip == TipAdnotare.CasetaText ? Visibility.Visible : Visibility.Collapsed;

            // A null tip falls through to the default label in both switches.
            txtEtichetaCuloare.Text = tip switch
            {
                TipAdnotare.Marcaj or TipAdnotare.Semn => PdfCore.TextCuloareSemn,
                TipAdnotare.CasetaText => PdfCore.TextCuloareText,
                _ => PdfCore.TextCuloare
            };
            txtEtichetaUmplere.Text = tip switch
            {
                TipAdnotare.Acoperire => PdfCore.TextCuloare,
                TipAdnotare.CasetaText => PdfCore.TextFundal,
                _ => PdfCore.TextUmplere
            };

            if (valori == null) return;

            // Assigning SelectedItem and IsChecked below raises the change and click handlers; the
            // flag makes ModificaProprietati ignore them, and finally lowers it even if an
            // assignment throws.
            _actualizareProprietati = true;
            try
            {
                mostraCuloare.Background = PensulaColoratoare(valori.Culoare);
                mostraUmplere.Background = PensulaColoratoare(valori.Umplere);
                mostraChenar.Background = PensulaColoratoare(valori.CuloareChenar);

                // The nearest item by numeric Tag is chosen: with tags 1, 2 and 3, a thickness of
                // 2.6 selects 3 (distance 0.4 against 0.6); ties go to the item listed first.
                cmbGrosime.SelectedItem = cmbGrosime.Items.OfType<ComboBoxItem>()
                    .OrderBy(i => Math.Abs((double)i.Tag! - valori.Grosime))
                    .FirstOrDefault();
                cmbOpacitate.SelectedItem = cmbOpacitate.Items.OfType<ComboBoxItem>()
                    .OrderBy(i => Math.Abs((double)i.Tag! - valori.Opacitate))
                    .FirstOrDefault();
                // Fonts need an exact Tag match; an unknown font leaves the combo box with no
                // selection.
                cmbFont.SelectedItem = cmbFont.Items.OfType<ComboBoxItem>()
                    .FirstOrDefault(i => (string)i.Tag! == valori.Font);
                // Shown in the current culture; AplicaMarimeFont reads it back invariantly after
                // turning commas into dots.
                cmbMarimeFont.Text = valori.MarimeFont.ToString(PdfCore.FormatMarime, CultureInfo.CurrentCulture);
                btnAldin.IsChecked = valori.Aldin;
                btnCursiv.IsChecked = valori.Cursiv;
                btnAliniereStanga.IsChecked = valori.Aliniere == AliniereText.Stanga;
                btnAliniereCentru.IsChecked = valori.Aliniere == AliniereText.Centru;
                btnAliniereDreapta.IsChecked = valori.Aliniere == AliniereText.Dreapta;
            }
            finally { _actualizareProprietati = false; }
        }

        /// <summary>Pensulă plină pentru o culoare; fără culoare, un fundal alb
        /// tăiat de o linie roșie.</summary>
        private static Brush? PensulaColoratoare(Color? culoare)
        {
            // With a colour, the swatch is a plain fill.
            if (culoare is { } c) return new SolidColorBrush(c);
            // A red 2-pixel diagonal from the bottom-left to the top-right of a 34 by 18 area;
            // Stretch.Fill scales it to whatever size the swatch has.
            DrawingBrush semn = new(new GeometryDrawing(null,
                new Pen(Brushes.Red, 2), new LineGeometry(new System.Windows.Point(0, 18), new System.Windows.Point(34, 0))))
            {
                Stretch = Stretch.Fill
            };
            DrawingGroup grup = new();
            grup.Children.Add(new GeometryDrawing(Brushes.White, null,
                new RectangleGeometry(new Rect(0, 0, 34, 18))));
            // Children draw in order, so the red line is painted over the white rectangle.
            grup.Children.Add(semn.Drawing);
            return new DrawingBrush(grup) { Stretch = Stretch.Fill };
        }

        /// <summary>Aplică o modificare de stil fie pe adnotația/le selectată(e),
        /// fie ca stil implicit al uneltei curente.</summary>
        private void ModificaProprietati(Action<StilAdnotare> modifica, Func<Adnotare, bool> seAplica)
        {
            // Returns while the panel is being filled, so displaying values never rewrites them.
            if (_actualizareProprietati) return;
            // With a selection only seAplica is used; each caller's lambda sets one property and
            // returns true.
            if (vizualizator.SelectieAdnotari.Count > 0)
                vizualizator.ModificaSelectia(seAplica);
            else
            {
                // Without a selection the tool's style is changed and the viewer's Stil is then
                // set from the tool's style, so the next annotation drawn uses it.
                modifica(StilCurent(_unealta));
                vizualizator.Stil = StilCurent(_unealta);
            }
            // Refreshing afterwards keeps swatches and combo boxes in step with the value just
            // applied.
            ActualizeazaPanouri();
        }

        private void CuloareContur_Click(object sender, MouseButtonEventArgs e)
            => AratePaleta(mostraCuloare, false, cl =>
            {
                // This palette offers no "no colour" button, and a null colour is ignored anyway,
                // so the main colour can never be cleared.
                if (cl is not { } c) return;
                ModificaProprietati(s => s.Culoare = c, a => { a.Culoare = c; return true; });
            });

        private void CuloareUmplere_Click(object sender, MouseButtonEventArgs e)
        {
            // Acoperirea nu poate rămâne fără umplere.
            bool fara = vizualizator.SelectieAdnotari.Count > 0
                ? vizualizator.SelectieAdnotari.All(p => p.Item2.Tip == TipAdnotare.Acoperire)
                : _unealta == UneltaAdnotare.Acoperire;
            // The no-colour option is hidden when every selected annotation is a cover, or, with
            // nothing selected, when the cover tool is active.
            AratePaleta(mostraUmplere, !fara, cl => ModificaProprietati(s => s.Umplere = cl,
                a => { a.Umplere = cl; return true; }));
        }

        private void CuloareChenar_Click(object sender, MouseButtonEventArgs e)
            => AratePaleta(mostraChenar, true, cl => ModificaProprietati(s => s.CuloareChenar = cl,
                a => { a.CuloareChenar = cl; return true; }));

        private void Grosime_Changed(object sender, SelectionChangedEventArgs e)
        {
            // A missing selection or a non-double Tag, such as after the panel clears the choice,
            // is ignored.
            if ((cmbGrosime.SelectedItem as ComboBoxItem)?.Tag is not double g) return;
            ModificaProprietati(s => s.Grosime = g, a => { a.Grosime = g; return true; });
        }

        private void Opacitate_Changed(object sender, SelectionChangedEventArgs e)
        {
            if ((cmbOpacitate.SelectedItem as ComboBoxItem)?.Tag is not double op) return;
            ModificaProprietati(s => s.Opacitate = op, a => { a.Opacitate = op; return true; });
        }

        private void Font_Changed(object sender, SelectionChangedEventArgs e)
        {
            if ((cmbFont.SelectedItem as ComboBoxItem)?.Tag is not string f) return;
            ModificaProprietati(s => s.Font = f, a => { a.Font = f; return true; });
        }

        private void Marime_Changed(object sender, SelectionChangedEventArgs e)
        {
            // Only string items are applied; typed text is handled on focus loss or Enter.
            if (cmbMarimeFont.SelectedItem is string txt) AplicaMarimeFont(txt);
        }

        private void Marime_LostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            var selectie = vizualizator.SelectieAdnotari;
            // Losing focus with the first selected annotation's size unchanged does nothing, so
            // merely leaving the box does not push that size onto the rest of a mixed selection.
            if (selectie.Count > 0 && cmbMarimeFont.Text ==
                selectie[0].Item2.MarimeFont.ToString(PdfCore.FormatMarime, CultureInfo.CurrentCulture))
                return;
            AplicaMarimeFont(cmbMarimeFont.Text);
        }

        private void Marime_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Enter) return;
            AplicaMarimeFont(cmbMarimeFont.Text);
            // Marking Enter handled stops it from being processed further after the size is
            // applied.
            e.Handled = true;
        }

        private void AplicaMarimeFont(string txt)
        {
            // "12,5" becomes "12.5" and parses to 12.5 invariantly; text that does not parse is
            // dropped without any change.
            if (!double.TryParse(txt.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out var m))
                return;
            // Sizes are kept between 4 and 200: 300 becomes 200 and 2 becomes 4.
            m = Math.Clamp(m, 4, 200);
            ModificaProprietati(s => s.MarimeFont = m, a => { a.MarimeFont = m; return true; });
        }

        private void Aldin_Click(object sender, RoutedEventArgs e)
        {
            // A null IsChecked counts as off.
            bool val = btnAldin.IsChecked == true;
            ModificaProprietati(s => s.Aldin = val, a => { a.Aldin = val; return true; });
        }

        private void Cursiv_Click(object sender, RoutedEventArgs e)
        {
            bool val = btnCursiv.IsChecked == true;
            ModificaProprietati(s => s.Cursiv = val, a => { a.Cursiv = val; return true; });
        }

        private void Aliniere_Click(object sender, RoutedEventArgs e)
        {
            // The button's Tag must name an AliniereText member exactly, e.g. "Centru"; this
            // TryParse overload is case-sensitive, and anything else is ignored.
            if (sender is not ToggleButton { Tag: string nume }
                || !Enum.TryParse(nume, out AliniereText val)) return;
            ModificaProprietati(s => s.Aliniere = val, a => { a.Aliniere = val; return true; });
        }

        private void StergeSelectia_Click(object sender, RoutedEventArgs e)
            => vizualizator.StergeAdnotarileSelectate();

        /// <summary>Paletă de culori sub elementul dat, cu opțiunea „fără culoare”
        /// la cerere și un buton de închidere.</summary>
        private void AratePaleta(FrameworkElement tinta, bool fara, Action<Color?> aleasa)
        {
            // StaysOpen = false closes the popup when the user clicks outside it.
            Popup popup = new()
            {
                PlacementTarget = tinta,
                Placement = PlacementMode.Bottom,
                StaysOpen = false,
                AllowsTransparency = true
            };
            // Each swatch is 20 wide plus 2 of margin on each side, which makes 24, so 192 fits
            // eight swatches per row.
            WrapPanel grila = new() { Width = 24 * 8 };
            foreach (Color culoare in Paleta)
            {
                Border swatch = new()
                {
                    Width = 20, Height = 20, Margin = new Thickness(2),
                    Cursor = Cursors.Hand,
                    Background = new SolidColorBrush(culoare),
                    BorderBrush = Brushes.Gray, BorderThickness = new Thickness(1),
                    ToolTip = Adnotare.CaText(culoare)[3..]
                };
                // The popup is closed before the callback runs, so any later UI the callback opens
                // is not covered by it.
                swatch.MouseLeftButtonUp += (_, _) => { popup.IsOpen = false; aleasa(culoare); };
                grila.Children.Add(swatch);
            }
            StackPanel panou = new();
            panou.Children.Add(grila);
            if (fara)
            {
                Button btn = new()
                {
                    Content = PdfCore.TextFaraCuloare, Margin = new Thickness(2, 4, 2, 0),
                    Style = (Style)FindResource(PdfCore.CheieStilButonPaleta)
                };
                // Choosing "no colour" passes null to the callback.
                btn.Click += (_, _) => { popup.IsOpen = false; aleasa(null); };
                panou.Children.Add(btn);
            }
            Button btnInchide = new()
            {
                Content = PdfCore.TextInchide, Margin = new Thickness(2, 4, 2, 0),
                Style = (Style)FindResource(PdfCore.CheieStilButonPaleta)
            };
            // Closing this way calls no callback and changes nothing.
            btnInchide.Click += (_, _) => popup.IsOpen = false;
            panou.Children.Add(btnInchide);
            popup.Child = new Border
            {
                Background = (Brush)FindResource(PdfCore.CheieFundalPaleta), BorderBrush = (Brush)FindResource(PdfCore.CheieChenarPaleta),
                BorderThickness = new Thickness(1), Padding = new Thickness(4), Child = panou
            };
            popup.IsOpen = true;
        }

        /// <summary>Meniul de ștampile predefinite, cu opțiunea de a adăuga data.</summary>
        private void Stampila_Click(object sender, RoutedEventArgs e)
        {
            // No stamp menu is shown until the view has a file path.
            if (_vm.FilePath == null) return;
            ContextMenu menu = new()
            {
                PlacementTarget = btnStampila,
                Placement = PlacementMode.Bottom
            };
            foreach ((string text, Color culoare) in StampilePredefinite)
            {
                MenuItem element = new()
                {
                    Header = new TextBlock
                    {
                        Text = text, Foreground = new SolidColorBrush(culoare),
                        FontWeight = FontWeights.Bold
                    }
                };
                element.Click += (_, _) => PuneStampilaCuText(text, culoare);
                menu.Items.Add(element);
            }
            menu.Items.Add(new Separator());
            var cuData = new MenuItem
            {
                Header = PdfCore.TextAdaugaData, IsCheckable = true,
                IsChecked = _stampilaCuData, StaysOpenOnClick = true
            };
            // StaysOpenOnClick lets the date option be toggled without closing the menu; the field
            // keeps the choice for later stamps.
            cuData.Click += (_, _) => _stampilaCuData = cuData.IsChecked;
            menu.Items.Add(cuData);
            MenuItem elementTextPropriu = new() { Header = PdfCore.TextStampilaProprie };
            // The parameterless overload is used for a user-defined stamp.
            elementTextPropriu.Click += (_, _) => PunePecetea();
            menu.Items.Add(elementTextPropriu);
            MenuItem elementSemnatura = new() { Header = PdfCore.TextSemnaturaDigitala };
            elementSemnatura.Click += (_, _) => AdaugaSemnatura();
            menu.Items.Add(elementSemnatura);
            menu.IsOpen = true;
        }

        private void PuneStampilaCuText(string text, Color culoare)
        {
            Adnotare stampila = new()
            {
                Tip = TipAdnotare.Stampila,
                Text = _stampilaCuData
                    ? text + " — " + DateTime.Today.ToString("yyyy.MM.dd", CultureInfo.InvariantCulture)
                    : text,
                Culoare = culoare, Font = PdfCore.Arimo, Aldin = true, Opacitate = 1.0
            };
            // Only the size is measured here; the rectangle starts at 0,0 and PunePecetea receives
            // it with that size.
            var marime = AsezareText.MarimeStampila(stampila, 16);
            stampila.Dreptunghi = new Rect(0, 0, marime.Width, marime.Height);
            PunePecetea(stampila);
        }

        /// <summary>
        /// Rebuilt on each access from the per-user folder.
        /// </summary>
        private static string DosarSemnaturi => Path.Combine(AppPaths.UserDir, PdfCore.DosarSemnaturiNume);

        /// <summary>Semnăturile salvate, de la cea mai recentă.</summary>
        private static List<string> SemnaturiSalvate()
        {
            try
            {
                // A missing folder gives an empty list; otherwise matching files are ordered by
                // last write time, newest first.
                return Directory.Exists(DosarSemnaturi)
                    ? Directory.GetFiles(DosarSemnaturi, PdfCore.FiltruSemnaturi)
                        .OrderByDescending(File.GetLastWriteTime)
                        .ToList()
                    : new List<string>();
            }
            catch (IOException)
            {
                return new List<string>();
            }
        }

        private static string SalveazaSemnatura(byte[] date)
        {
            // CreateDirectory does nothing if the folder already exists.
            Directory.CreateDirectory(DosarSemnaturi);
            // The name is made from the prefix, the current time in the configured format and the
            // extension; two saves that format to the same time share a path, and WriteAllBytes
            // overwrites the earlier file.
            string cale = Path.Combine(DosarSemnaturi,
                $"{PdfCore.PrefixSemnatura}{DateTime.Now.ToString(PdfCore.FormatDataSemnatura)}{PdfCore.ExtensieSemnatura}");
            File.WriteAllBytes(cale, date);
            return cale;
        }
    }
}
