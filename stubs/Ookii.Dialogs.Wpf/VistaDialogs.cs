// Stands in for the Ookii.Dialogs.Wpf package (VistaOpenFileDialog, VistaFolderBrowserDialog),
// which no registry here serves. Only the members VelviLin and EasyOcrIDReader call; both hand on
// to WPF's own Microsoft.Win32.OpenFileDialog and OpenFolderDialog.
using System.IO;
using System.Windows;
using Microsoft.Win32;

namespace Ookii.Dialogs.Wpf
{
    public class VistaOpenFileDialog
    {
        private readonly OpenFileDialog _dialog = new OpenFileDialog();

        public string Title { get => _dialog.Title; set => _dialog.Title = value; }
        public string Filter { get => _dialog.Filter; set => _dialog.Filter = value; }
        public bool Multiselect { get => _dialog.Multiselect; set => _dialog.Multiselect = value; }
        public bool CheckFileExists { get => _dialog.CheckFileExists; set => _dialog.CheckFileExists = value; }
        public bool CheckPathExists { get => _dialog.CheckPathExists; set => _dialog.CheckPathExists = value; }
        public bool ValidateNames { get => _dialog.ValidateNames; set => _dialog.ValidateNames = value; }
        public string[] FileNames => _dialog.FileNames;

        public bool? ShowDialog() => _dialog.ShowDialog();
    }

    public class VistaFolderBrowserDialog
    {
        private readonly OpenFolderDialog _dialog = new OpenFolderDialog();

        public string Description { get; set; }
        public bool UseDescriptionForTitle { get; set; }
        // OpenFolderDialog always offers a new-folder button.
        public bool ShowNewFolderButton { get; set; }

        /// <summary>A path ending in a separator opens inside that folder; otherwise it is preselected.</summary>
        public string SelectedPath { get; set; }

        public bool? ShowDialog() => ShowDialog(null);

        public bool? ShowDialog(Window owner)
        {
            if (UseDescriptionForTitle)
                _dialog.Title = Description;
            if (!string.IsNullOrEmpty(SelectedPath))
            {
                if (SelectedPath.EndsWith(Path.DirectorySeparatorChar))
                    _dialog.InitialDirectory = SelectedPath;
                else
                    _dialog.FolderName = SelectedPath;
            }
            bool? rasp = owner != null ? _dialog.ShowDialog(owner) : _dialog.ShowDialog();
            if (rasp == true)
                SelectedPath = _dialog.FolderName;
            return rasp;
        }
    }
}
