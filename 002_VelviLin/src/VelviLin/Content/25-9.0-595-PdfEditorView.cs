/*
 * Asks the user how to split the open PDF, then builds the output names and writes one file per
 * segment on a background thread. It reports the count in the hint box and the status bar. The
 * dialog starts from the document's page count. Segments come either from a maximum size or
 * straight from the dialog, and names use chapter titles only in chapter mode.
 */
namespace VelviLin.Content
{
    using VelviLin.Core.PdfEditor;
    using netDxf;
    using Ookii.Dialogs.Wpf;
    using System;
    using System.IO.Packaging;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Security.Cryptography.X509Certificates;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Documents;
    using System.Windows.Ink;
    using System.Windows.Markup;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Effects;
    using System.Windows.Threading;

    public partial class PdfEditorView : UserControl, IDocumentInFila
    {
        private async Task DivizeazaDupaSegmenteAsync()
        {
            var dlg = new PjxDivizeare(PdfEditorViewModel.NrPagini(document));
            // A cancelled or closed dialog (ShowDialog returning false or null) returns without
            // writing anything.
            if (dlg.ShowDialog() != true)
                return;

            var lucru = await i();
            // Copies the password field to a local so the background lambda reads one fixed value.
            string parola = this.parola;
            var scrise = await Task.Run(() =>
            {
                // Size mode converts megabytes to bytes, so 2.5 MB becomes 2.5 × 1024 × 1024 =
                // 2,621,440 bytes.
                var segmente = dlg.Mod == ModImpartire.Marime
                    ? VelviLin.Core.PdfEditor.Motor.ScriitorPdf.SegmentePeMarime(lucru, parola, (long)(dlg.MaximMegaocteti * 1024d * 1024d))
                    : dlg.Segmente;
                // Each name is the generated base, then the text from baa.cal.Bkj(), then the
                // dialog's extension.
                var nume = (dlg.Mod == ModImpartire.Capitole
                    ? VelviLin.Core.PdfEditor.Impartire.Nume(dlg.Prefix, segmente.Count, dlg.Titluri)
                    : VelviLin.Core.PdfEditor.Impartire.Nume(dlg.Prefix, segmente.Count, null))
                    .Select(n => n + baa.cal.Bkj() + dlg.Extensie).ToList();
                var fisiere = VelviLin.Core.PdfEditor.Motor.ScriitorPdf.Imparte(lucru, parola, segmente);
                // File i is written under name i, inside the folder chosen in the dialog.
                for (var i = 0; i < fisiere.Count; i++)
                    VelviLin.Core.PdfEditor.Motor.ScriitorPdf.ScrieFisier(Path.Combine(dlg.Folder, nume[i]), fisiere[i]);
                return nume;
            });
            // The {n} placeholder is replaced with the number of names returned from the
            // background task.
            txtHint.Text = baa.cal.BkD().Replace("{n}", scrise.Count.ToString());
            VelviLin.Helpers.MessageManager.SendStatus(baa.cal.BkD().Replace("{n}", scrise.Count.ToString()), Brushes.Gray);
        }
    }
}
