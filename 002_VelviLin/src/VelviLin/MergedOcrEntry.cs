using System.Collections.Generic;
using DxfClasses;
using VelviLin.CitireActe;
using VelviLin.CitireActe.Contracte.ModA;
using VelviLin.CitireActe.Documente;

namespace VelviLin
{
    /// <summary>
    /// Entry pentru OCR - suportă un singur act sau merge multiple acte într-unul singur.
    /// </summary>
    public class MergedOcrEntry
    {
        public List<string> ImagePaths { get; set; } = new List<string>();
        public ActVerificare Act { get; set; }
        public Person MergedPerson { get; set; } = new Person();
        public List<FataOcr> Fete { get; set; } = new List<FataOcr>();
        /// <summary>
        /// Defaults to 1 so a new entry counts as a single act. IsMerged is true only above 1, and
        /// NumarImagini counts Fete, not ImagePaths.
        /// </summary>
        public int NumarActe { get; set; } = 1;

        /// <summary>Indică dacă entry-ul conține mai mult de un act</summary>
        public bool IsMerged => NumarActe > 1;

        /// <summary>Numărul de imagini procesate</summary>
        public int NumarImagini => Fete.Count;
    }
}
