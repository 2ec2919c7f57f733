using System.Collections.ObjectModel;

namespace VelviLin.Content
{
    /// <summary>Un act din dosar, editabil în panoul de proprietăți al parcelei.</summary>
    public sealed class EditableActItem
    {
        public string Text { get; set; } = "";

        public override string ToString() => Text;
    }

    /// <summary>
    /// Dosarul documentului legat de o parcelă, în panoul de proprietăți: actele (în dosar,
    /// separate prin ';') se editează în listă și se scriu înapoi la <see cref="SaveChanges"/>.
    /// </summary>
    public sealed class DosarViewModel
    {
        private readonly DocumentManager.CGXmlDoc _doc;

        public DosarViewModel(DocumentManager.CGXmlDoc doc)
        {
            _doc = doc;
            foreach (var act in (doc.dosar?.Acte ?? "").Split(';', System.StringSplitOptions.RemoveEmptyEntries | System.StringSplitOptions.TrimEntries))
                Acte.Add(new EditableActItem { Text = act });
        }

        public string NrDosar => _doc.NrDosar;

        public ObservableCollection<EditableActItem> Acte { get; } = new();

        public void RemoveAct(EditableActItem act)
        {
            Acte.Remove(act);
            SaveChanges();
        }

        /// <summary>Scrie actele din listă înapoi în dosarul documentului.</summary>
        public void SaveChanges()
        {
            if (_doc.dosar != null) _doc.dosar.Acte = string.Join(";", Acte.Select(a => a.Text.Trim()).Where(a => a.Length > 0));
        }
    }
}
