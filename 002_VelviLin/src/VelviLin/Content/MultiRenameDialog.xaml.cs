/*
 * Previews renaming a list of files to a prefix plus a zero-padded counter, optionally keeping
 * each original extension, and exposes the chosen settings to the caller. The constructor sorts
 * the paths by file name in natural numeric order, so both the preview and the numbering follow
 * that order. Each settings change rebuilds the preview and stores the parsed values, and OK
 * parses them once more before closing with a true result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using MahApps.Metro.Controls;

namespace VelviLin.Content
{
    public partial class MultiRenameDialog : MetroWindow
    {
        private readonly List<string> _filePaths;

        /// <summary>
        /// Prefix and KeepExtension read the controls live, while the numeric settings are only
        /// stored by UpdatePreview and OK_Click.
        /// </summary>
        public string Prefix => txtPrefix.Text ?? string.Empty;
        public int StartCounter { get; private set; } = 1;
        public int Increment { get; private set; } = 1;
        public int Padding { get; private set; }
        public bool KeepExtension => chkKeepExtension.IsChecked == true;

        public MultiRenameDialog(List<string> filePaths)
        {
            InitializeComponent();
            _filePaths = filePaths
                .OrderBy(Path.GetFileName, NumericFileNameComparer.Instance)
                .ToList();

            // Builds the first preview now that the paths exist; handlers that fired during
            // InitializeComponent returned early at the null guard.
            UpdatePreview();
        }

        private void OnSettingsChanged(object sender, RoutedEventArgs e) => UpdatePreview();

        private void UpdatePreview()
        {
            // Wait for the visual tree fully to load before trying to access the UI inputs.
            if (lstPreview == null || _filePaths == null) return;

            // Safely parse the inputs. If the user deletes text while typing, it safely defaults to 1 or 3
            if (!int.TryParse(txtStartCounter?.Text, out int start)) start = 1;
            if (!int.TryParse(txtIncrement?.Text, out int incr)) incr = 1;
            if (!int.TryParse(txtPadding?.Text, out int pad)) pad = 3;

            // Clamp values
            if (incr <= 0) incr = 1;
            if (pad <= 0) pad = 1;
            if (pad > 10) pad = 10;

            StartCounter = start;
            Increment = incr;
            Padding = pad;

            var previewList = new List<string>();
            int currentNumber = start;
            string currentPrefix = txtPrefix?.Text ?? string.Empty;
            bool keepExt = chkKeepExtension?.IsChecked == true;

            foreach (var path in _filePaths)
            {
                string originalName = Path.GetFileName(path);
                string ext = keepExt ? Path.GetExtension(path) : "";
                // Example: prefix "IMG_", start 1, increment 2, padding 3 and kept extensions turn
                // a.jpg into IMG_001.jpg and b.jpg into IMG_003.jpg. PadLeft never truncates, so
                // numbers wider than the padding keep all their digits.
                string numPart = currentNumber.ToString().PadLeft(pad, '0');
                string newName = currentPrefix + numPart + ext;

                previewList.Add($"{originalName} → {newName}");
                currentNumber += incr;
            }

            lstPreview.ItemsSource = previewList;
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            // Safely parse one last time on submit
            if (!int.TryParse(txtStartCounter.Text, out int start)) start = 1;
            if (!int.TryParse(txtIncrement.Text, out int incr)) incr = 1;
            if (!int.TryParse(txtPadding.Text, out int pad)) pad = 3;
            if (incr <= 0) incr = 1;
            if (pad <= 0) pad = 1;
            if (pad > 10) pad = 10;

            // The properties are set straight from the text boxes at confirmation, with the same
            // defaults and clamps as the preview.
            StartCounter = start;
            Increment = incr;
            Padding = pad;

            DialogResult = true;
            Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }

        /// <summary>
        /// Compares two strings treating runs of digits as numbers, so that
        /// "File_9" sorts before "File_10". Other characters compare case-insensitively.
        /// </summary>
        internal sealed class NumericFileNameComparer : IComparer<string>
        {
            public static readonly NumericFileNameComparer Instance = new NumericFileNameComparer();

            public int Compare(string x, string y)
            {
                // A null sorts before any string, and two nulls are equal.
                if (x == null && y == null) return 0;
                if (x == null) return -1;
                if (y == null) return 1;

                int i = 0, j = 0;
                while (i < x.Length && j < y.Length)
                {
                    bool xDigit = char.IsDigit(x[i]);
                    bool yDigit = char.IsDigit(y[j]);

                    if (xDigit && yDigit)
                    {
                        int xStart = i;
                        while (i < x.Length && char.IsDigit(x[i])) i++;
                        int yStart = j;
                        while (j < y.Length && char.IsDigit(y[j])) j++;

                        // Digit runs are compared as strings, so runs of any length work without
                        // numeric overflow. Example: "File_9" against "File_10" reaches the runs
                        // "9" and "10", and the shorter run sorts first. "007" sorts after "7"
                        // because its run is longer.
                        string xNum = x.Substring(xStart, i - xStart);
                        string yNum = y.Substring(yStart, j - yStart);

                        // The longer digit run sorts later; runs of equal length compare ordinally.
                        if (xNum.Length != yNum.Length)
                            return xNum.Length.CompareTo(yNum.Length);
                        int cmp = string.Compare(xNum, yNum, StringComparison.Ordinal);
                        if (cmp != 0) return cmp;
                    }
                    else
                    {
                        int cmp = char.ToLowerInvariant(x[i]).CompareTo(char.ToLowerInvariant(y[j]));
                        if (cmp != 0) return cmp;
                        i++;
                        j++;
                    }
                }

                // When one string runs out, the one with fewer characters left sorts first, so
                // "abc" precedes "abcd"; if both end together the result is 0.
                return (x.Length - i).CompareTo(y.Length - j);
            }
        }
}
