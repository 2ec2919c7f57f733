/*
 * Holds the PDF editor view's fixed style tables (default annotation styles per tool, a colour
 * palette, predefined stamps) and the small handlers for signatures, page lookup, thumbnail
 * resizing, keyboard shortcuts, the outline and search. Both signature handlers turn image bytes
 * into a page image, build a signature annotation from it and hand it to the viewer to place at
 * the middle of the current page. The page helpers look pages up by position in the view model's
 * page list, which the thumbnail and viewer code share. The shortcut methods only forward to
 * viewer navigation and zoom, using zero-based page indices.
 */
using ModEditor = VelviLin.Content.ModLucru;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using VelviLin.Core.PdfEditor;
using VelviLin.Core.PdfEditor.Adnotari;
using VelviLin.Core.PdfEditor.Semnare;
using VelviLin.Core.Services;
using Microsoft.Win32;
using Ookii.Dialogs.Wpf;

namespace VelviLin.Content
{
    /// <summary>
    /// Editorul PDF: citire, organizarea paginilor, adnotari, stampile si semnaturi.
    /// </summary>
    public partial class PdfEditorView : UserControl, IDocumentInFila
    {
        #region Stiluri implicite pe unealta

        /// <summary>
        /// Starting style for each annotation tool. Properties left out of an entry keep the
        /// defaults of StilAdnotare. The cover tool fills with white at zero thickness, so it hides
        /// what lies under it without drawing an outline. Selectare has no entry.
        /// </summary>
        private static readonly Dictionary<UneltaAdnotare, StilAdnotare> Stiluri = new()
        {
            [UneltaAdnotare.Text] = new() { Culoare = Colors.Black, MarimeFont = 12, Grosime = 1 },
            [UneltaAdnotare.Evidentiere] = new() { Culoare = Color.FromRgb(255, 230, 0) },
            [UneltaAdnotare.Subliniere] = new() { Culoare = Color.FromRgb(0, 120, 215) },
            [UneltaAdnotare.Taiere] = new() { Culoare = Color.FromRgb(220, 0, 0) },
            [UneltaAdnotare.Creion] = new() { Culoare = Color.FromRgb(220, 0, 0), Grosime = 2 },
            [UneltaAdnotare.Marker] = new() { Culoare = Color.FromRgb(255, 230, 0), Grosime = 12, Opacitate = 0.4 },
            [UneltaAdnotare.Linie] = new() { Culoare = Color.FromRgb(220, 0, 0), Grosime = 2 },
            [UneltaAdnotare.Sageata] = new() { Culoare = Color.FromRgb(220, 0, 0), Grosime = 2 },
            [UneltaAdnotare.Dreptunghi] = new() { Culoare = Color.FromRgb(220, 0, 0), Grosime = 2 },
            [UneltaAdnotare.Elipsa] = new() { Culoare = Color.FromRgb(220, 0, 0), Grosime = 2 },
            [UneltaAdnotare.Acoperire] = new() { Culoare = Colors.White, Umplere = Colors.White, Grosime = 0 },
            [UneltaAdnotare.Notita] = new() { Culoare = Color.FromRgb(255, 216, 60) }
        };

        #endregion

        #region Palete

        /// <summary>
        /// Sixteen fixed colours offered for picking, kept in this order: neutrals first, then
        /// hues.
        /// </summary>
        private static readonly Color[] Paleta =
        {
            Colors.Black,
            Color.FromRgb(64, 64, 64),
            Color.FromRgb(128, 128, 128),
            Colors.White,
            Color.FromRgb(220, 0, 0),
            Color.FromRgb(255, 140, 0),
            Color.FromRgb(255, 230, 0),
            Color.FromRgb(46, 184, 46),
            Color.FromRgb(30, 123, 52),
            Color.FromRgb(0, 120, 215),
            Color.FromRgb(31, 63, 160),
            Color.FromRgb(128, 48, 192),
            Color.FromRgb(224, 48, 160),
            Color.FromRgb(139, 74, 28),
            Color.FromRgb(255, 244, 168),
            Color.FromRgb(200, 228, 255)
        };

        /// <summary>
        /// Nine built-in stamps, each pairing a label with its ink colour. Labels are read through
        /// TextAcces once, when the type is first initialised, not each time a stamp is used.
        /// </summary>
        private static readonly (string Text, Color Culoare)[] StampilePredefinite =
        {
            (TextAcces.Defines(TextType.pdfStampCompliant), Color.FromRgb(31, 63, 160)),
            (TextAcces.Defines(TextType.pdfStampApproved), Color.FromRgb(30, 123, 52)),
            (TextAcces.Defines(TextType.pdfStampAccepted), Color.FromRgb(30, 123, 52)),
            (TextAcces.Defines(TextType.pdfStampReceived), Color.FromRgb(31, 63, 160)),
            (TextAcces.Defines(TextType.pdfStampInvalid), Color.FromRgb(192, 38, 45)),
            (TextAcces.Defines(TextType.pdfStampVoid), Color.FromRgb(192, 38, 45)),
            (TextAcces.Defines(TextType.pdfStampRejected), Color.FromRgb(192, 38, 45)),
            (TextAcces.Defines(TextType.pdfStampDraft), Color.FromRgb(96, 96, 96)),
            (TextAcces.Defines(TextType.pdfStampConfidential), Color.FromRgb(192, 38, 45))
        };

        #endregion

        internal static void SeteazaVizibil(UIElement element, bool vizibil)
        {
            // Collapsed rather than Hidden, so a hidden element also gives up its layout space.
            element.Visibility = vizibil ? Visibility.Visible : Visibility.Collapsed;
        }

        #region Semnaturi

        private void SemnaturaDesenata_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new SemnaturaOlografaDialog { Owner = Window.GetWindow(this) };
            // Leaving with a cancelled dialog or with no drawn image does nothing.
            if (dialog.ShowDialog() != true || dialog.Png == null)
            {
                return;
            }
            if (dialog.Pastreaza)
            {
                // The drawing is kept for later only when the user asks for that; placement on the
                // page happens either way.
                SalveazaSemnatura(dialog.Png);
            }
            ImaginePagina imagine = DecodeazaImagine(dialog.Png, false);
            // If decoding fails, nothing is placed, but a drawing already saved above stays saved.
            if (imagine is not null)
            {
                vizualizator.PuneInMijloculPaginii(ConstruiesteAdnotare(imagine, TipAdnotare.Semnatura, 40));
            }
        }

        private void SemnaturaDinFisier_Click(object sender, RoutedEventArgs e)
        {
            byte[] octeti = AlegeImagine(TextAcces.Defines(TextType.pdfSignatureImageTitle));
            // Null means no file was chosen.
            if (octeti == null)
            {
                return;
            }
            ImaginePagina imagine = DecodeazaImagine(octeti, true);
            if (imagine is null)
            {
                return;
            }
            // A signature loaded from a file is always saved, and what is saved is the decoded
            // image's bytes rather than the raw file bytes.
            SalveazaSemnatura(imagine.Octeti);
            vizualizator.PuneInMijloculPaginii(ConstruiesteAdnotare(imagine, TipAdnotare.Semnatura, 40));
        }

        #endregion

        #region Pagini

        private bool PaginaEliminata(PdfPageItem pagina)
        {
            // True once the page is no longer in the view model's list, for example after it was
            // deleted.
            return !_vm.Pages.Contains(pagina);
        }

        private void ThumbSizeDebounceTimer_Tick(object s, EventArgs e)
        {
            // Stopping first makes the timer fire once per burst of size changes instead of
            // repeating.
            _thumbSizeDebounceTimer.Stop();
            if (_mod == ModEditor.Organizare)
            {
                // In organise mode the whole panel is rebuilt before new thumbnails are generated,
                // so they match the new size.
                RecreazaPanouPaginilor();
            }
            GenereazaMiniaturi();
        }

        private void ThumbnailPanel_DragLeave(object sender, DragEventArgs e)
        {
            AscundeIndicatorInserare();
        }

        private int IndexPagina(PdfPageItem pagina)
        {
            // Returns -1 when the page is not in the list.
            return _vm.Pages.IndexOf(pagina);
        }

        private int IndexMiniatura(Border miniatura)
        {
            // Position among the panel's children, or -1 if the border is not one of them.
            return thumbnailPanel.Children.IndexOf(miniatura);
        }

        private int ObtinePozitieInserare()
        {
            // Always returns the default insertion position, whatever the drag state.
            return PozitieInserareImplicita;
        }

        private int IndexulPaginii(PdfPageItem pagina)
        {
            // Same lookup as IndexPagina: -1 when the page is absent.
            return _vm.Pages.IndexOf(pagina);
        }

        #endregion

        #region Scurtaturi

        private void ScurtaturaPaginaAnterioara()
        {
            vizualizator.PaginaAnterioara();
        }

        private void ScurtaturaPaginaUrmatoare()
        {
            vizualizator.PaginaUrmatoare();
        }

        private void ScurtaturaPrimaPagina()
        {
            vizualizator.MergiLaPagina(0);
        }

        private void ScurtaturaUltimaPagina()
        {
            // Indices are zero-based: with a PageCount of 5 this asks for page 4, and an empty
            // document passes -1.
            vizualizator.MergiLaPagina(_vm.PageCount - 1);
        }

        private void ScurtaturaMaresteZoom()
        {
            vizualizator.ZoomInainte();
        }

        private void ScurtaturaMicsoreazaZoom()
        {
            vizualizator.ZoomInapoi();
        }

        #endregion

        #region Cuprins si cautare

        private void ExtindeTotCuprinsul_Click(object sender, RoutedEventArgs e)
        {
            ExtindeCuprins(true);
        }

        private void RestrangeTotCuprinsul_Click(object sender, RoutedEventArgs e)
        {
            ExtindeCuprins(false);
        }

        private void Cauta_Click(object sender, RoutedEventArgs e)
        {
            // Reuses the search button's handler with the same sender and arguments.
            BtnDeschideCautare_Click(sender, e);
        }

        #endregion

        private void RevinoLaSelectare()
        {
            // Makes selection the active tool again.
            SelecteazaUnealta(UneltaAdnotare.Selectare);
        }
    }
}
