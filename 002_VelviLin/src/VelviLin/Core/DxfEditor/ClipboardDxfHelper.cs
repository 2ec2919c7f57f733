using System.Collections.Generic;
using System.Linq;
using netDxf;
using netDxf.Entities;

namespace VelviLin.Core.DxfEditor
{
    /// <summary>Entitățile unui desen venit prin clipboard pe care editorul le poate lipi.</summary>
    public static class ClipboardDxfHelper
    {
        /// <summary>
        /// Polilinii 2D, linii, texte, MText-uri și puncte; inserțiile de bloc rămân pe dinafară,
        /// pentru că blocul lor nu vine cu ele.
        /// </summary>
        public static List<EntityObject> ExtractSupportedEntities(DxfDocument doc) =>
            FiltruSectorInrudit.Afisabile(doc).Where(e => e is not Insert).ToList();
    }
}
