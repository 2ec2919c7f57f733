using System;
using System.Collections.Generic;
using DocumentManager;
using netDxf;

namespace FunctionLibrary
{
    /// <summary>Zona intravilan citită dintr-un desen și potrivită pe imobilele încărcate.</summary>
    public static class IntravilanEditor
    {
        /// <summary>
        /// Citește zona din desen și întoarce, pentru fiecare document încărcat care are teren în zonă,
        /// aria (m², rotunjită) din interiorul ei.
        /// </summary>
        public static (ZonaIntravilan Zona, Dictionary<int, int> Statistica) ProcesareIntravilan(string cale)
        {
            var desen = DxfDocument.Load(cale) ?? throw new InvalidOperationException("Desenul nu a putut fi citit: " + cale);
            var zona = ZonaIntravilan.DinDesen(desen);
            var statistica = new Dictionary<int, int>();
            foreach (var (id, doc) in CGDocManager.Instance.xmlDocList)
            {
                int arie = (int)Math.Round(zona.ArieInZona(doc.land));
                if (arie > 0) statistica[id] = arie;
            }
            return (zona, statistica);
        }
    }
}
