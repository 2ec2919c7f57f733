using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Win32;
using VelviLin.Core.PdfEditor;
using VelviLin.Core.PdfEditor.Adnotari;
using VelviLin.Core.PdfEditor.Motor;
using VelviLin.Core.PdfEditor.Semnare;
using VelviLin.Helpers;

namespace VelviLin.Content
{
    public partial class PdfEditorView : UserControl, IDocumentInFila
    {
        #region Semnături (P9)

        /// <summary>Versiunea verificării în curs; o verificare mai veche e abandonată.</summary>
        private int _versiuneSemnaturi;

        /// <summary>Verifică semnăturile documentului curent, într-un fir de fundal. Un rezultat
        /// rămas de la un document anterior nu apare niciodată pentru cel curent (versiunea e
        /// reverificată după așteptare).</summary>
        private async void VerificaSemnaturiAsync()
        {
            // Bumping the version before the first await makes any verification still running for
            // an earlier document fail the check after its await, so its result is dropped.
            int versiune = ++_versiuneSemnaturi;
            // The old signature list is cleared at once so the gutter never shows a previous
            // document's signers while the new check runs.
            _semnaturi = new List<StareSemnatura>();
            _semnaturiVerificate = false;
            ActualizeazaSemneGutier();

            if (_vm.NumarSemnaturi == 0) return;
            // The bytes are read on the UI thread and captured, so the background task works on a
            // fixed array even if the view model changes meanwhile.
            byte[] continut = _vm.ContinutBaza;
            if (continut == null) return;

            List<StareSemnatura> stari;
            try
            {
                stari = await Task.Run(() => VerificatorSemnaturi.Verifica(continut));
            }
            catch (Exception ex)
            {
                // An error from a superseded check is swallowed silently; only the current
                // document's failure is reported.
                if (versiune == _versiuneSemnaturi)
                    MessageManager.SendStatus($"* Nu am putut verifica semnăturile: {ex.Message}", Brushes.Yellow);
                return;
            }
            // Still on the UI thread here, so comparing the version and assigning the fields
            // cannot interleave with a newer call.
            if (versiune != _versiuneSemnaturi) return;

            _semnaturi = stari;
            _semnaturiVerificate = true;
            ActualizeazaSemneGutier();

            // Mesaj de bun-simț la document încărcat: semnăturile valide spun „de către
            // cine", iar dacă vreuna e invalidă se anunță imediat.
            if (stari.Count == 0) return;
            // Only the first invalid signature is described; the others are counted neither in the
            // message nor separately.
            List<StareSemnatura> invalide = stari.Where(s => !s.Valida).ToList();
            if (invalide.Count == 0)
            {
                // Distinct keeps a signer who signed twice from being listed twice, while the
                // count still reports every signature, e.g. "(2 semnături) de A".
                string semnatari = string.Join("; ", stari.Select(s => s.Semnatar).Distinct());
                MessageManager.SendStatus(
                    $"* PDF semnat electronic {(stari.Count != 1 ? $"({stari.Count} semnături) de" : "de")}"
                    + $" {semnatari}", Brushes.Green);
            }
            else
            {
                StareSemnatura s = invalide[0];
                MessageManager.SendStatus(
                    $"* PDF semnat electronic de {s.Semnatar}, însă semnătura e invalidă — {DescriereSemnatura(s)}",
                    Brushes.Orange);
            }
        }
        #endregion

        #region Comentarii și adnotări

        /// <summary>Versiunea preluării în curs; o preluare mai veche nu suprascrie una mai nouă.</summary>
        private int _versiuneComentarii;

        /// <summary>Preia comentariile/adnotările din PDF în fundal.</summary>
        private async Task PreiaAdnotariInFundalAsync()
        {
            int versiune = ++_versiuneComentarii;
            // Page sources are snapshotted on the UI thread; the background task must not
            // enumerate the live page collection.
            var surse = _vm.Pages.Select(p => ((PdfPageItem, (DocumentPdfium, int)?))(p, p.SursaMotor)).ToList();
            Dictionary<PdfPageItem, List<AdnotareStraina>> straine;
            straine = await Task.Run(() => AdnotariStraina.PreiaDin(_doc, surse, includeComentarii: true));
            // A null result means nothing was read, and the existing comments are left as they
            // are.
            if (straine == null || versiune != _versiuneComentarii)
                return;   // nimic preluat, sau preluare abandonată pentru una mai nouă

            _straine = straine;
            _strainePreluate = true;
            RecreeazaComentarii();
        }
        #endregion

        #region Search

        /// <summary>Versiunea căutării în curs — una nouă anulează rezultatul celei vechi.</summary>
        private int _versiuneCautare;

        /// <summary>Caută textul pe întreg documentul, pe un fir de fundal; paginile fără strat de
        /// text extras sunt extrase acum, fără să blocheze interfața.</summary>
        private async Task CautaAsync(bool pastreazaPozitia)
        {
            string text = txtCautare.Text;
            bool exacta = chkCautareExacta.IsChecked == true;
            // The version is taken before the empty-text branch, so clearing the box also cancels
            // a search still running.
            int versiune = ++_versiuneCautare;
            List<PdfPageItem> pagini = _vm.Pages.ToList();

            if (text.Trim().Length == 0)
            {
                _rezultateCautare = new List<(PdfPageItem pagina, int inceput, int lungime)>();
                _rezultatCurent = -1;
                txtRezultateCautare.Text = "";
                vizualizator.SeteazaRezultate(_rezultateCautare, -1);
                return;
            }

            txtRezultateCautare.Text = S.Ellipsis;
            // Extraction runs on every page, which can be slow, hence the background thread and
            // the ellipsis shown meanwhile.
            List<string> straturi = await Task.Run(() => AsiguraStraturile(pagini, null));
            if (versiune != _versiuneCautare) return;

            List<RezultatCautare> gasite = CautareText.Cauta(straturi, text, exacta);

            // Păstrăm rezultatul aflat sub ochi ca „curent" dacă a supraviețuit recalculării
            // (același loc).
            var cauta = _rezultatCurent >= 0 && _rezultatCurent < _rezultateCautare.Count
                ? _rezultateCautare[_rezultatCurent] : default;

            // Result page numbers index the snapshot taken at the start, not the live page list,
            // so they match the layers that were searched.
            _rezultateCautare = gasite
                .Select(r => (pagina: pagini[r.pagina], inceput: r.inceput, lungime: r.lungime)).ToList();

            if (_rezultateCautare.Count == 0)
            {
                _rezultatCurent = -1;
                // If no page produced a text layer, the message says the pages had to be
                // extracted, rather than that the text was simply not found.
                txtRezultateCautare.Text = straturi.All(s => s == null) ? S.CautatCuExtragere : S.CautatFaraSuccess;
                vizualizator.SeteazaRezultate(_rezultateCautare, -1);
                return;
            }

            int curenta = Math.Max(0, vizualizator.PaginaCurenta);
            // The tuple equality matches only the same page object, start and length, so the
            // current hit survives a refresh only if it is exactly unchanged.
            int cautat = pastreazaPozitia ? _rezultateCautare.IndexOf(cauta) : -1;
            if (cautat < 0)
                cautat = Math.Max(0, gasite.FindIndex(r => r.pagina >= curenta));
            _rezultatCurent = cautat;
            AfiseazaRezultatCurent();
        }
        #endregion

        #region Rulare operații

        /// <summary>Aplică o transformare peste conținutul documentului și o înregistrează ca pas
        /// anulabil; selecția de pagini e refăcută după poziții.</summary>
        private async Task<bool> RuleazaSalvareAsync(string ceSeFace, Func<byte[], byte[]> transformare, bool aplatizeaza)
        {
            if (_vm.FilePath == null || _ocupat)
                return false;

            vizualizator.InchideEditorul(true);
            var instantaneu = _vm.InstantaneuPentruScriere();
            List<PdfPageItem> paginiVechi = _vm.Pages.ToList();
            // The selection is kept as indices because rebasing replaces the page objects; indices
            // past the new page count are dropped below.
            List<int> selectate = PaginiSelectate().Select(p => paginiVechi.IndexOf(p)).ToList();
            // The old state is captured before the work so the command can undo back to it.
            StareBaza veche = _vm.CapteazaStarea();
            StareBaza noua = null;
            await RuleazaOcupatAsync(ceSeFace, async () =>
            {
                noua = await Task.Run(() => ConstruiesteBaza(instantaneu, transformare, aplatizeaza));
            });
            // A null result covers both a thrown error, already reported by RuleazaOcupatAsync,
            // and a transformation that produced nothing; no undo step is recorded then.
            if (noua == null)
                return false;

            _vm.CommandManager.Execute(new RebazareCommand(_vm, veche, noua));
            _selectie.Clear();
            foreach (int index in selectate.Where(i => i >= 0 && i < _vm.Pages.Count))
                _selectie.Add(_vm.Pages[index]);
            ReimprospateazaSelectia();
            ReincarcaPaginile(null);
            ActualizeazaComenzile();
            return true;
        }

        /// <summary>Rulează o operație lungă cu interfața blocată și cu descrierea ei în bara de indicii.</summary>
        private async Task RuleazaOcupatAsync(string ceSeFace, Func<Task> lucru)
        {
            SeteazaOcupat(true);
            string indiciuVechi = txtHint.Text;
            txtHint.Text = ceSeFace;
            try
            {
                await lucru();
            }
            catch (Exception ex)
            {
                MessageManager.SendStatus("* " + DescriereEroare(ex), Brushes.Red);
            }
            finally
            {
                // The busy flag and hint are restored in finally so a failed operation never
                // leaves the editor locked.
                SeteazaOcupat(false);
                txtHint.Text = indiciuVechi;
            }
        }
        #endregion

        #region Reducere dimensiune (P17)

        /// <summary>Recomprimă imaginile documentului, ca pas anulabil.</summary>
        private async Task OptimizeazaComprimaAsync()
        {
            if (_vm.FilePath == null || _ocupat)
                return;

            var dialog = new ReducereMarimeDialog((long)(_vm.ContinutBaza?.Length ?? 0))
            {
                Owner = Window.GetWindow(this),
            };
            if (dialog.ShowDialog() != true)
                return;

            var optiuni = dialog.Optiuni;
            string parola = _vm.Parola;
            RezultatCompresie rechemare = null;
            long inainte = 0;
            // The lambda runs on a background thread and writes inainte and rechemare; they are
            // read only after the await completes.
            bool ok = await RuleazaSalvareAsync("AsLohubaVaYL", baza =>
            {
                (byte[] continut, _, _) = MotorPdfium.Interpreteaza(baza, parola);
                inainte = continut.LongLength;
                (byte[] comprimat, rechemare) = TransformariPagini.Comprima(continut, null, optiuni);
                return comprimat;
            }, aplatizeaza: false);
            if (!ok || rechemare == null)
                return;

            // The size after is taken from the rebased content, not from the compressor's output.
            long dupa = _vm.ContinutBaza?.Length ?? 0;
            bool SePoateReduce = rechemare.PaginiPastrate.Count > 0;
            string pastrate = SePoateReduce ? ($"{L._0e804294a40c}{rechemare.PaginiPastrate.Count} {(rechemare.PaginiPastrate.Count == 1 ? L._10e04a379201 : L._9a4b68422f4e)}{L._10f5b6c730af}") : "";
            MessageManager.SendStatus(rechemare.ImaginiRecomprimate > 0
                    ? $"{L._82c26f742b1b}{ProprietatiPdf.MarimeFisier(inainte)}{L._13cb33fbfce1}{ProprietatiPdf.MarimeFisier(dupa)} {rechemare.ImaginiRecomprimate} {L._86c68100fb45}{pastrate}."
                    : L._b678eea3b0c8,
                rechemare.ImaginiRecomprimate == 0 ? Brushes.Yellow : Brushes.Green);
        }
        #endregion
    }
}
