using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using VelviLin.Core.Verificare;
using Microsoft.Win32;

namespace VelviLin.Content
{
    /// <summary>
    /// Colectează setările pentru <see cref="VerificareSector"/>: fișierele PDF care se verifică
    /// (multe se aleg dintr-odată) și mărimea eșantionului (procent sau număr fix).
    /// </summary>
    public partial class VerificareSectorDialog : Window
    {
        // Idurile imobilelor cu care se potrivesc PDF-urile.
        private readonly IReadOnlyCollection<int> _iduri;

        // IE-urile fără dosar — nu intră în numărul din care se ia eșantionul.
        private readonly IReadOnlySet<int> _faraDosarIe;
        private readonly string _folderInitial;
        private readonly List<string> _fisiere = [];

        public VerificareSectorDialog(IReadOnlyCollection<int> iduri, string folderInitial, IReadOnlySet<int>? faraDosarIe = null)
        {
            InitializeComponent();
            _iduri = iduri;
            _faraDosarIe = faraDosarIe ?? new HashSet<int>();
            _folderInitial = folderInitial;
            // Invariant culture keeps the default value as "20" with a dot, which ParseazaValoare
            // reads back in any regional setting.
            txtProcent.Text = Valoare.ToString(System.Globalization.CultureInfo.InvariantCulture);
            Actualizeaza();
        }

        /// <summary>Potrivirea PDF↔IE calculată la ultima actualizare a dialogului.</summary>
        public PotrivirePdf Potrivire { get; private set; } = new();
        public double Valoare { get; private set; } = 20;
        public ModEsantion Mod => rbNumar.IsChecked == true ? ModEsantion.Numar : ModEsantion.Procent;

        private void Alege_Click(object sender, RoutedEventArgs e)
        {
            var fd = new OpenFileDialog
            {
                Title = "Alege rezultat SES",
                Filter = "Rezultat SES (PDF)|*.pdf",
                Multiselect = true
            };
            // Anything other than true (cancel or close) leaves the earlier selection unchanged.
            if (AlegeFisier(fd, _folderInitial, this) != true) return;
            // A new choice replaces the earlier list rather than adding to it.
            _fisiere.Clear();
            _fisiere.AddRange(fd.FileNames);
            Actualizeaza();
        }

        /// <summary>
        /// Normalizează folderul inițial al dialogului: fără spații la capete și fără separator final.
        /// Întoarce calea dacă folderul există, altfel null (și pentru căi invalide).
        /// </summary>
        internal static string? NormalizeazaFolder(string? folder)
        {
            if (string.IsNullOrWhiteSpace(folder)) return null;
            try
            {
                string cale = Path.GetFullPath(folder.Trim());
                string rad = Path.GetPathRoot(cale) ?? "";
                // The trailing separator is trimmed only past the root, so "C:\" stays "C:\" and
                // does not become "C:", which would mean the current folder on that drive.
                if (cale.Length > rad.Length) cale = cale.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                return Directory.Exists(cale) ? cale : null;
            }
            catch (Exception ex) when (ex is ArgumentException or NotSupportedException or PathTooLongException
                                       or System.Security.SecurityException) { return null; }
        }

        /// <summary>
        /// Deschide dialogul în folderul dat; dacă dialogul respinge folderul, se redeschide fără folder inițial.
        /// </summary>
        internal static bool? AlegeFisier(FileDialog fd, string? folder, Window proprietar)
        {
            string? valid = NormalizeazaFolder(folder);
            if (valid != null) fd.InitialDirectory = valid;
            // If ShowDialog rejects the initial folder with ArgumentException, the dialog opens
            // again with no initial folder instead of failing. The filter applies only when a
            // folder was set, so other argument errors still propagate.
            try { return fd.ShowDialog(proprietar); }
            catch (ArgumentException) when (valid != null)
            {
                fd.InitialDirectory = "";
                return fd.ShowDialog(proprietar);
            }
        }

        /// <summary>
        /// IsInitialized stops updates during XAML loading, because IsChecked="True" on rbProcent
        /// raises Checked early.
        /// </summary>
        private void Mod_Changed(object sender, RoutedEventArgs e)    { if (IsInitialized) Actualizeaza(); }
        private void Valoare_Changed(object sender, TextChangedEventArgs e) { if (IsInitialized) Actualizeaza(); }

        // Selectarea modului cu tab-ul / cu clic în câmp (nu cu săgeți/clic pe RadioButton-ul propriu-zis):
        // valoarea cu care se numără eșantionul trebuie să fie cea a modului care se face.
        private void Procent_GotFocus(object sender, KeyboardFocusChangedEventArgs e) => rbProcent.IsChecked = true;
        private void Numar_GotFocus(object sender, KeyboardFocusChangedEventArgs e) => rbNumar.IsChecked = true;

        // =====================================================================
        //   PREVIZUALIZARE LIVE (read-only) + VALIDARE
        // =====================================================================

        /// <summary>Valoarea din text (null ⇒ text gol sau non-număr); acceptă și virgula zecimală.</summary>
        internal static double? ParseazaValoare(string? text)
        {
            // Commas become dots before parsing with invariant culture, so "12,5" and "12.5" both
            // give 12.5. NaN is rejected, but infinity passes here and is caught by the range
            // checks.
            if (double.TryParse((text ?? "").Trim().Replace(',', '.'), System.Globalization.NumberStyles.Float,
                                System.Globalization.CultureInfo.InvariantCulture, out double v) && !double.IsNaN(v))
                return v;
            return null;
        }

        private void Actualizeaza()
        {
            // Text and check events can fire while InitializeComponent is still building the tree,
            // before these fields are set; returning early avoids a null dereference.
            if (txtPdf == null || txtPrevizualizare == null) return; // o schimbare a textului în timpul InitializeComponent vine înainte ca toate controalele să fie create
            Potrivire = VerificareSector.PotrivestePdf(_fisiere, _iduri);
            int peIe = Potrivire.PeId.Count;
            // Only matched IEs that have a dossier count toward the sample base, so an IE without
            // a dossier never inflates the sample size.
            int peIeCuDosar = Potrivire.PeId.Keys.Count(idSub => !_faraDosarIe.Contains(idSub));

            // câte fișiere s-au ales + ce PDF-uri nu s-au potrivit
            txtPdf.Text = _fisiere.Count == 0
                ? "Nu e ales niciun fișier (obligatoriu — acolo sînt cărțile funciare pe care le verifică SES)."
                : $"{_fisiere.Count} " + (_fisiere.Count == 1 ? "fișier PDF selectat" : "fișiere PDF selectate") + $" — potrivite cu {peIe} " + (peIe == 1 ? "inscripție/dosar" : "inscripții/dosare") + ".";

            var probleme = new List<string>();
            if (Potrivire.Necorelate.Count > 0)
                probleme.Add("Nu se potrivesc cu niciun IE" + $" ({Potrivire.Necorelate.Count}): {Rezuma(Potrivire.Necorelate)}");
            if (Potrivire.Duble.Count > 0)
                probleme.Add("S-au potrivit cu mai multe IE — dublate pe discul SES" + $" ({Potrivire.Duble.Count}): {Rezuma(Potrivire.Duble)}");
            txtPdfProbleme.Text = string.Join("  ", probleme);
            txtPdfProbleme.Visibility = probleme.Count > 0 ? Visibility.Visible : Visibility.Collapsed;

            // validarea mărimii eșantionului
            string? eroare = null;
            double? nr = ParseazaValoare(Mod == ModEsantion.Procent ? txtProcent.Text : txtNumar.Text);
            if (nr == null) eroare = Mod == ModEsantion.Procent ? "Introduceți un procent valid." : "Introduceți un număr valid.";
            else if (Mod == ModEsantion.Procent && (nr <= 0 || nr > 100)) eroare = "Procentul trebuie să fie între 0 și 100.";
            else if (Mod == ModEsantion.Numar && (nr < 1 || nr != Math.Floor(nr.Value))) eroare = "Numărul trebuie să fie întreg și cel puțin 1.";

            txtEroare.Text       = eroare ?? "";
            txtEroare.Visibility = eroare != null ? Visibility.Visible : Visibility.Collapsed;

            if (eroare == null)
            {
                // Valoare is updated only from valid input, so it always keeps the last accepted
                // value of the current mode.
                Valoare = nr!.Value;
                int esantion = VerificareSector.MarimeEsantion(peIeCuDosar, Mod, Valoare);
                string faraDosarTxt = _faraDosarIe.Count > 0
                    ? " Vor mai primi " + $"{_faraDosarIe.Count} " + "CFF fără dosar SES" + " (doar pe verificările întregi / incrementale)."
                    : "";
                txtPrevizualizare.Text = peIeCuDosar > 0
                    ? $"~{esantion} CFF primite " + "dintr-un total de " + $"{peIeCuDosar} " + (peIeCuDosar == 1 ? "inscripție/dosar verificat de SES" : "inscripții/dosare verificate de SES") + " (cu pagina 4 disponibilă)."
                      + (_faraDosarIe.Count > 0 ? " " + "Se potrivește cu fiecare dosar primit lista din el (se verifică sistematic — fiecare pagină 1 potrivită)." : "")
                      + (Mod == ModEsantion.Numar && Valoare > peIeCuDosar ? " " + "(mai mult decât există — se iau toate.)" : "")
                      + " " + "Se alege la întâmplare (fiecare fișier, nu dintr-odată — o serie prevede ex. pag1-5;11-20, care se înlocuiesc oricum între ele). Drept eșantion se iau CFF-uri întregi, nu pagini lipsă." + faraDosarTxt
                    : _faraDosarIe.Count > 0 && peIe > 0
                        ? "Inscripțiile potrivite sînt toate fără dosar SES — nu se alege eșantion." + faraDosarTxt
                        : "Inscriptiile importate nu au date pentru potrivire inca. Se seteaza pe fiecare imobil din magistrala actionand butonul \"Verificare Sector IE\" sau de la fila PDF Sector din ecranul primar.";
            }
            else txtPrevizualizare.Text = "";
            // Start needs valid input and at least one matched PDF. Matches that all lack a
            // dossier still enable it, even though the sample is empty.
            btnIncepe.IsEnabled = eroare == null && peIe > 0;
        }

        /// <summary>Primele 5 elemente ale unei liste, separate prin virgulă, plus „ …” dacă sînt mai multe.</summary>
        private static string Rezuma(IReadOnlyList<string> lista) =>
            string.Join(", ", lista.Take(5)) + (lista.Count > 5 ? " …" : "");

        private void Incepe_Click(object sender, RoutedEventArgs e)
        {
            // A second guard for when IsDefault triggers Enter while the button is disabled;
            // DialogResult is set only when the state is valid.
            if (btnIncepe.IsEnabled) DialogResult = true;
        }
    }
}
