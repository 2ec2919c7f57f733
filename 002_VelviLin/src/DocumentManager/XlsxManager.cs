using ClosedXML.Excel;
using ConfigLoader;

namespace DocumentManager
{
    /// <summary>
    /// Tabelul imobilelor sectorului (imobile.xlsx în folderul sectorului): un rând pe document,
    /// cu ID-ul în prima coloană.
    /// </summary>
    public class XlsxManager
    {
        public const string NumeFisier = "imobile.xlsx";

        public static XlsxManager Instance { get; } = new();

        private static string Cale => Path.Combine(Config.districtPath, NumeFisier);

        /// <summary>Rescrie tabelul din documentele bazei de date, în ordinea ID-ului.</summary>
        public void PopulateImobileXlsx()
        {
            using var carte = new XLWorkbook();
            var foaie = carte.AddWorksheet("Imobile");
            string[] antet = { "ID", "Nr. dosar", "IE", "Suprafata" };
            for (int c = 0; c < antet.Length; c++) foaie.Cell(1, c + 1).Value = antet[c];
            int rand = 2;
            foreach (var doc in CGDocManager.Instance.xmlDocList.Values.OrderBy(d => d.ID))
            {
                foaie.Cell(rand, 1).Value = doc.ID;
                foaie.Cell(rand, 2).Value = doc.NrDosar ?? "";
                foaie.Cell(rand, 3).Value = doc.IeEfectiv ?? "";
                foaie.Cell(rand, 4).Value = doc.land?.Area ?? 0;
                rand++;
            }
            carte.SaveAs(Cale);
        }

        /// <summary>Adaugă offsetul la ID-ul fiecărui rând; întoarce câte rânduri s-au schimbat.</summary>
        public int DecaleazaIdImobile(int offset)
        {
            if (!File.Exists(Cale)) return 0;
            using var carte = new XLWorkbook(Cale);
            int schimbate = 0;
            foreach (var rand in carte.Worksheet(1).RowsUsed().Skip(1))
                if (rand.Cell(1).TryGetValue(out int id))
                {
                    rand.Cell(1).Value = id + offset;
                    schimbate++;
                }
            carte.Save();
            return schimbate;
        }
    }
}
