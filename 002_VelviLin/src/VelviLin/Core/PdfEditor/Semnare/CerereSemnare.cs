using System.Windows;

namespace VelviLin.Core.PdfEditor.Semnare
{
    /// <summary>Parametrii unei cereri de semnare digitală.</summary>
    public sealed record CerereSemnare
    {
        /// <summary>Pagina câmpului (index 0-bază).</summary>
        public int Pagina { get; init; }

        /// <summary>Locul aspectului vizual, coordonate PDF (origine stânga-jos); implicit
        /// <see cref="Rect.Empty"/>.</summary>
        public Rect Dreptunghi { get; init; } = Rect.Empty;

        /// <summary>Index 0-bazic al unui câmp existent (<c>null</c> = câmp nou).</summary>
        public int? CampExistent { get; init; }

        /// <summary>Generatorul aspectului: primește dimensiunea casetei (puncte, format PDF).
        /// <c>null</c> — fără aspect vizual.</summary>
        public Func<Size, byte[]>? Aspect { get; init; }

        public string Nume { get; init; } = "";

        public string Motiv { get; init; } = "";

        public string Locatie { get; init; } = "";

        /// <summary>
        /// Local time, taken when the record is created, not when it is signed.
        /// </summary>
        public DateTime Data { get; init; } = DateTime.Now;

        /// <summary>Octeți rezervați <c>/Contents</c> — limita containerului PKCS#7.</summary>
        public int Spatiu { get; init; } = 32_768;
    }
}
