/*
 * Asks for an existing parent folder and a name, checks both, and creates the district folder
 * inside the parent. On success the path is stored in CreatedDistrictPath and the dialog closes
 * with a true result. Any failed check or file-system error is shown in txtEroare, and the dialog
 * stays open.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using MahApps.Metro.Controls;

namespace VelviLin
{
    /// <summary>
    /// Creeaza folderul unui district nou; <see cref="CreatedDistrictPath"/> e calea lui,
    /// pe care fereastra principala o deschide apoi.
    /// </summary>
    public partial class CreateDistrictDialog : MetroWindow
    {
        /// <summary>
        /// Stays null unless the folder was created.
        /// </summary>
        public string CreatedDistrictPath { get; private set; }

        public CreateDistrictDialog()
        {
            InitializeComponent();
        }

        private void Alege_Click(object sender, RoutedEventArgs e)
        {
            // The picker opens in the folder currently typed, and cancelling it keeps the text.
            var dialog = new Microsoft.Win32.OpenFolderDialog { InitialDirectory = txtFolderParinte.Text };
            if (dialog.ShowDialog(this) == true)
                txtFolderParinte.Text = dialog.FolderName;
        }

        private void Creeaza_Click(object sender, RoutedEventArgs e)
        {
            string parinte = txtFolderParinte.Text.Trim();
            string nume = txtNume.Text.Trim();
            if (!Directory.Exists(parinte))
            {
                txtEroare.Text = "Alegeți un folder existent.";
                return;
            }
            // Path.GetInvalidFileNameChars includes directory separators, so a name such as "a\b"
            // is rejected.
            if (nume.Length == 0 || nume.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                txtEroare.Text = "Numele districtului nu poate fi gol și nu poate conține caractere nepermise.";
                return;
            }

            string cale = Path.Combine(parinte, nume);
            // Un folder care are deja continut nu e folosit drept district nou.
            if (Directory.Exists(cale) && Directory.EnumerateFileSystemEntries(cale).Any())
            {
                txtEroare.Text = "Folderul există deja și nu este gol.";
                return;
            }

            try
            {
                // An existing empty folder is accepted here unchanged.
                Directory.CreateDirectory(cale);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                txtEroare.Text = ex.Message;
                return;
            }

            CreatedDistrictPath = cale;
            // Setting DialogResult closes the modal dialog, and ShowDialog then returns true.
            DialogResult = true;
        }
    }
}
