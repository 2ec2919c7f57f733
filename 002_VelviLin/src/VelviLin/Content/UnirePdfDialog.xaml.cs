using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using Microsoft.Win32;

namespace VelviLin.Content
{
    /// <summary>Alege PDF-urile care se unesc, în ordinea în care intră în fișierul nou.</summary>
    public partial class UnirePdfDialog : Window
    {
        private readonly ObservableCollection<string> _fisiere = new();

        /// <param name="alegeLaDeschidere">Alegerea fișierelor se deschide odată cu dialogul.</param>
        public UnirePdfDialog(bool alegeLaDeschidere)
        {
            InitializeComponent();
            listaFisiere.ItemsSource = _fisiere;
            if (alegeLaDeschidere)
                Loaded += (_, _) => Adauga_Click(this, new RoutedEventArgs());
        }

        /// <summary>Fișierele alese, în ordinea din listă.</summary>
        public List<string> Fisiere => new(_fisiere);

        private void Adauga_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new OpenFileDialog { Filter = "PDF (*.pdf)|*.pdf", Multiselect = true };
            if (dialog.ShowDialog(this) != true) return;
            foreach (var f in dialog.FileNames) _fisiere.Add(f);
            btnUneste.IsEnabled = _fisiere.Count > 0;
        }

        private void Elimina_Click(object sender, RoutedEventArgs e)
        {
            if (listaFisiere.SelectedItem is string f) _fisiere.Remove(f);
            btnUneste.IsEnabled = _fisiere.Count > 0;
        }

        private void Sus_Click(object sender, RoutedEventArgs e) => Muta(-1);

        private void Jos_Click(object sender, RoutedEventArgs e) => Muta(1);

        private void Muta(int pas)
        {
            int i = listaFisiere.SelectedIndex, j = i + pas;
            if (i < 0 || j < 0 || j >= _fisiere.Count) return;
            _fisiere.Move(i, j);
            listaFisiere.SelectedIndex = j;
        }

        private void Uneste_Click(object sender, RoutedEventArgs e) => DialogResult = true;
    }
}
