using System.Collections.Generic;
using netDxf;
using netDxf.Entities;

namespace VelviLin.Core.DxfEditor.TarlaBalancer
{
    /// <summary>Rolul parcelei în rebalansare.</summary>
    public enum ParcelType
    {
        Primary,
        Secondary,
        Auxiliary,
    }

    /// <summary>Felul în care o limită a unei parcele legate nu se aliniază între MAL-uri.</summary>
    public enum MisalignmentKind
    {
        Gap,
        Overlap,
    }

    /// <summary>O parcelă din tarla: conturul, suprafața curentă, cea țintă (din documentul legat) și rolul ei.</summary>
    public class TarlaParcel
    {
        public Polyline2D Poly { get; set; }
        public double CurrentArea { get; set; }
        public double OriginalArea { get; set; }
        public double TargetArea { get; set; }
        /// <summary>Surplusul față de țintă (negativ = lipsă).</summary>
        public double Delta => CurrentArea - TargetArea;
        public ParcelType Type { get; set; }
        public string Label { get; set; } = "";
        public Vector2 LabelPoint { get; set; }
        public global::DocumentManager.CGXmlDoc LinkedDoc { get; set; }
        /// <summary>Parcela din care provine un surplus (auxiliar).</summary>
        public TarlaParcel Origin { get; set; }
        public string Note { get; set; }
        /// <summary>Cheia grupului (partaj/comasare) din care parcela e o parte; null pentru o parcelă de sine stătătoare.</summary>
        public string GroupKey { get; set; }
        public string GroupLabel { get; set; }
    }

    public class TarlaBalancerOptions
    {
        /// <summary>Surplusul care nu mai are unde merge se îmbină cu cea mai apropiată parcelă rămasă.</summary>
        public bool AuxiliaryToSecondaries { get; set; } = true;
        public double MinAuxiliaryArea { get; set; } = 5;
        public double MinSecondaryArea { get; set; } = 5;
    }

    /// <summary>Rezultatul unei rulări: raportul, avertismentele și conturile de dinainte și de după (pentru undo/redo).</summary>
    public class TarlaBalancerResult
    {
        public bool Success { get; set; }
        /// <summary>Desenul a fost modificat.</summary>
        public bool Applied { get; set; }
        public string Report { get; set; } = "";
        public List<string> Warnings { get; } = new();
        public List<TarlaParcel> CorrectedParcels { get; set; } = new();
        public List<TarlaParcel> AbsorbedParcels { get; set; } = new();
        public List<Polyline2D> OriginalPolylines { get; } = new();
        public List<Polyline2D> NewPolylines { get; } = new();
    }
}
