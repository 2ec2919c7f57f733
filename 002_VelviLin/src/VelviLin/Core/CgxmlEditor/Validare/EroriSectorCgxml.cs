using System.Threading;
using DocumentManager;
using RuleEngine;

namespace VelviLin.Core.CgxmlEditor.Validare
{
    /// <summary>Erorile unui document al sectorului: ID-ul, câte sunt blocante și primul mesaj.</summary>
    public sealed record EroriDocument(int Id, int Blocante, string Mesaj);

    /// <summary>Copia unui document luată pe firul ferestrei, validată apoi în fundal.</summary>
    public sealed record InstantaneuDocument(int Id, CGXmlDoc Copie, string Amprenta);

    /// <summary>Validarea tuturor documentelor sectorului cu seturile de reguli.</summary>
    public sealed class EroriSectorCgxml
    {
        /// <summary>Seturile și conținutul lor, ca să se știe cu ce reguli s-a făcut o copie.</summary>
        public static string AmprentaReguli(IReadOnlyList<SetValidare> seturi) =>
            string.Join("|", seturi.Select(s => s.Nume + ":" + s.Reguli.ToString().GetHashCode()));

        /// <summary>Copia documentului, cu amprenta regulilor.</summary>
        public InstantaneuDocument Pregateste(CGXmlDoc doc, string amprentaReguli) =>
            new(doc.ID, PresetReader.CloneazaDocument(doc), amprentaReguli);

        /// <summary>Documentele cu erori blocante; <paramref name="progres"/> primește câte s-au validat.</summary>
        public static List<EroriDocument> Valideaza(IReadOnlyList<InstantaneuDocument> instantanee,
            IReadOnlyList<SetValidare> seturi, IProgress<int>? progres, CancellationToken anulare)
        {
            var erori = new List<EroriDocument>();
            for (int i = 0; i < instantanee.Count; i++)
            {
                anulare.ThrowIfCancellationRequested();
                InstantaneuDocument d = instantanee[i];
                // Copia e a validării, așa că regulile o pot modifica pe loc.
                var simulare = SimulareReguli.Ruleaza(d.Copie, seturi.Select(s => (s.Nume, s.Reguli)), false);
                var blocante = simulare.Mesaje.Where(m => Problema.DinSeveritate(m.Severitate) == NivelProblema.Eroare).ToList();
                if (blocante.Count > 0)
                    erori.Add(new EroriDocument(d.Id, blocante.Count, blocante[0].Text));
                progres?.Report(i + 1);
            }
            return erori;
        }
    }
}
