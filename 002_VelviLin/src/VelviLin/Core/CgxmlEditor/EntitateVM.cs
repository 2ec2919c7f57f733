/*
 * Base view-model for the tree of entity rows: each node knows its parent, its children and its
 * fields, and derives modified state, paths and problem badges from them. Subclasses register
 * fields through Camp, which hooks each field's Schimbat event so a change notifies the node, its
 * ancestors and the owning document. Problem data comes in through SeteazaProblemeProprii, then
 * RecalculeazaAgregate walks the subtree bottom-up to cache error and warning totals that the
 * badges read. GrupVM is a generic node whose children are an observable collection and which
 * adopts items as they are added.
 */
using System.Collections.Generic;

namespace VelviLin.Core.CgxmlEditor
{
    // EntitateVM - baza arborelui de randuri. Contine DOAR mecanismele generice
    // (camp, expandare, parinte, instantiere campuri). Fiecare tip de entitate
    // defineste in propria clasa constructia campurilor (Camp<T>(...)), deci
    // adaugarea unui camp nou NU atinge baza.

    public abstract class EntitateVM : Observabil
    {
        // Campurile entitatii, in ordinea in care au fost adaugate.
        private readonly List<Camp> _campuri = new List<Camp>();

        public abstract TipEntitate Tip { get; }
        public abstract string Titlu { get; }
        public abstract string Pictograma { get; }

        // Sumarul afisat sub titlu in arbore.
        public virtual string Rezumat => null;

        public EntitateVM Parinte { get; internal set; }

        public virtual IEnumerable<EntitateVM> Copii
            => System.Array.Empty<EntitateVM>();

        public IReadOnlyList<Camp> Campuri => _campuri;

        /// <summary>
        /// Walks up the Parinte links and returns the first DocumentCgxmlVM, which can be this node
        /// itself; null when no node on the chain is a document.
        /// </summary>
        public DocumentCgxmlVM Document
        {
            get
            {
                var p = this;
                while (p != null)
                {
                    if (p is DocumentCgxmlVM d) return d;
                    p = p.Parinte;
                }
                return null;
            }
        }

        // Calea in arbore, din titlurile stramosilor.
        public string Cale => Parinte != null ? Parinte.Cale + @"\" + Titlu : Titlu;

        // Lantul de la radacina pana la aceasta entitate; primul element e radacina.
        public IEnumerable<EntitateVM> Stramosi
        {
            get
            {
                var lant = new List<EntitateVM>();
                // Inserting at index 0 puts the root first and this node last; the node itself is
                // included.
                for (EntitateVM p = this; p != null; p = p.Parinte) lant.Insert(0, p);
                return lant;
            }
        }

        private bool _esteNou;
        // Entitate adaugata, inca nesalvata.
        public bool EsteNou
        {
            get => _esteNou;
            internal set
            {
                // EsteModificat depends on EsteNou, so it is re-announced, but only when the value
                // actually changed.
                if (Seteaza(ref _esteNou, value))
                    Anunta(nameof(EsteModificat));
            }
        }

        internal virtual void Reimprospateaza() { }

        // Executa schimbarile ca un singur pas de istoric.
        protected void UnSingurPas(System.Action schimbari)
        {
            // Without a document there is no history, and the changes simply run ungrouped.
            var doc = Document?.Istoric;
            doc?.IncepeGrup();
            try
            {
                schimbari();
            }
            finally
            {
                // Runs in finally so the group is closed even when schimbari throws, keeping
                // IncepeGrup and IncheieGrup paired.
                doc?.IncheieGrup();
            }
        }

        // Modificat: entitate noua, oricare camp modificat sau oricare copil modificat.
        public virtual bool EsteModificat
        {
            get
            {
                // Checks stop at the first hit; children are checked recursively through their own
                // EsteModificat.
                if (EsteNou) return true;
                foreach (var camp in _campuri)
                    if (camp.EsteModificat) return true;
                foreach (var copil in Copii)
                    if (copil.EsteModificat) return true;
                return false;
            }
        }

        private bool _expandat;
        public bool Expandat
        {
            get => _expandat;
            // The badges switch between own and subtree counts when expansion changes, so they are
            // re-announced.
            set { if (Seteaza(ref _expandat, value)) LaSchimbareExpandare(); }
        }

        private bool _vizibilInArbore = true;
        public bool VizibilInArbore
        {
            get => _vizibilInArbore;
            set => Seteaza(ref _vizibilInArbore, value);
        }

        private IReadOnlyList<Problema> _problemeProprii = System.Array.Empty<Problema>();
        public IReadOnlyList<Problema> ProblemeProprii => _problemeProprii;

        public NivelProblema? NivelPropriu
        {
            get
            {
                // Merges the entity's own problem levels with each field's Nivel; the result is
                // the highest non-null level by enum order, or null when nothing has a level.
                var niveluri = new List<NivelProblema?>(
                    System.Linq.Enumerable.Select(_problemeProprii, p => (NivelProblema?)p.Nivel));
                foreach (var camp in _campuri)
                    niveluri.Add(camp.Nivel);
                var valide = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Where(niveluri, n => n.HasValue));
                return valide.Count == 0 ? default(NivelProblema?) : System.Linq.Enumerable.Max(valide);
            }
        }

        // Agregari pe subarbore.
        private NivelProblema? _nivelSubarbore;
        public NivelProblema? NivelSubarbore => _nivelSubarbore;

        private int _numarEroriSubarbore;
        public int NumarEroriSubarbore => _numarEroriSubarbore;

        private int _numarAvertismenteSubarbore;
        public int NumarAvertismenteSubarbore => _numarAvertismenteSubarbore;

        // Insigna agrega subarborele. Cand nodul e deschis si are copii,
        // insigna afiseaza doar problemele lui proprii.
        public int InsignaErori => ArataDoarProprii
            ? NumarProblemePropriiCuNivel(NivelProblema.Eroare)
            : _numarEroriSubarbore;
        public int InsignaAvertismente => ArataDoarProprii
            ? NumarProblemePropriiCuNivel(NivelProblema.Avertisment)
            : _numarAvertismenteSubarbore;

        /// <summary>
        /// Counts problems attached to the entity itself plus those on each of its fields, without
        /// visiting children.
        /// </summary>
        private int NumarProblemePropriiCuNivel(NivelProblema nivel)
            => System.Linq.Enumerable.Count(_problemeProprii, p => p.Nivel == nivel)
               + System.Linq.Enumerable.Sum(_campuri,
                    c => System.Linq.Enumerable.Count(c.Probleme, p => p.Nivel == nivel));

        /// <summary>
        /// Example: a node with 1 own error and two children holding 2 errors each shows 5 when
        /// collapsed and 1 when expanded, since the open children show their own badges.
        /// </summary>
        private bool ArataDoarProprii => _expandat && System.Linq.Enumerable.Any(Copii);

        // Helper pentru instantierea campurilor in subclase:
        //   NumarA = Camp(new CampText(this) { CampCgxml="NUMAR", Eticheta="NUMAR/A" });
        protected T Camp<T>(T camp) where T : Camp
        {
            // Setting Entitate and subscribing before adding lets the field report changes to this
            // node; _campuri keeps registration order, which Campuri exposes.
            camp.Entitate = this;
            camp.Schimbat += LaSchimbareCamp;
            _campuri.Add(camp);
            return camp;
        }

        // Propaga schimbarea unui camp catre stramosi si catre document.
        protected virtual void LaSchimbareCamp(Camp camp)
        {
            Anunta(nameof(EsteModificat));
            Anunta(nameof(Titlu));
            Anunta(nameof(Rezumat));
            // Every ancestor re-announces EsteModificat because its value includes this node's
            // state.
            for (var p = Parinte; p != null; p = p.Parinte)
                p.Anunta(nameof(EsteModificat));
            // The document is notified last; a node with no document skips this step.
            Document?.Schimba(this, camp);
        }

        /// <summary>
        /// False when there is no document, since a null result compared with true is false.
        /// </summary>
        protected bool SeRestaureaza => Document?.Istoric.SeAplica == true;

        // Cauta un camp dupa cheie; "sub.camp" coboara in subentitatea "sub".
        public virtual Camp GasesteCamp(string cale)
        {
            if (string.IsNullOrWhiteSpace(cale)) return null;
            cale = cale.Trim();
            // Only the first dot splits: for "a.b.c" the subentity "a" receives "b.c". A leading
            // dot at index 0 is not treated as a split.
            int punct = cale.IndexOf('.');
            if (punct > 0)
            {
                var sub = Subentitate(cale.Substring(0, punct));
                if (sub != null)
                    return sub.GasesteCamp(cale.Substring(punct + 1));
            }
            // When no subentity matched, the whole path, dot included, is compared against this
            // node's own field keys, ignoring case.
            return System.Linq.Enumerable.FirstOrDefault(_campuri,
                c => string.Equals(c.Cheie, cale, System.StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Base nodes expose no subentities, so dotted paths only resolve in subclasses that
        /// override this.
        /// </summary>
        public virtual EntitateVM Subentitate(string nume) => null;

        // Dupa salvare: campurile si copiii isi curata starea modificata.
        internal virtual void MarcheazaSalvat()
        {
            // Fields are cleared first, then EsteNou, then each child recursively, so the final
            // announcement reflects the saved state.
            foreach (var camp in _campuri) camp.MarcheazaSalvat();
            EsteNou = false;
            foreach (var copil in Copii) copil.MarcheazaSalvat();
            Anunta(nameof(EsteModificat));
        }

        private void LaSchimbareExpandare()
        {
            Anunta(nameof(InsignaErori));
            Anunta(nameof(InsignaAvertismente));
        }

        internal void SeteazaProblemeProprii(IReadOnlyList<Problema> probleme)
        {
            // Skips the notifications when an empty list would replace an empty list; otherwise
            // the given list reference is stored as is.
            if (_problemeProprii.Count == 0 && probleme.Count == 0) return;
            _problemeProprii = probleme;
            Anunta(nameof(NivelPropriu));
            Anunta("PictogramaProblema");
        }

        // Recalculeaza agregarile pe intreg subarborele si le intoarce.
        internal (NivelProblema? Nivel, int Erori, int Avertismente) RecalculeazaAgregate()
        {
            // Post-order walk: each child's totals are computed before being summed here. Example:
            // 1 own error plus children returning 2 errors with 0 warnings and 0 errors with 3
            // warnings gives 3 errors, 3 warnings and the highest level by enum order.
            NivelProblema? nivel = NivelPropriu;
            int erori = NumarProblemePropriiCuNivel(NivelProblema.Eroare);
            int avertismente = NumarProblemePropriiCuNivel(NivelProblema.Avertisment);
            foreach (var copil in Copii)
            {
                var (nivelCopil, erorile, avertismentele) = copil.RecalculeazaAgregate();
                erori += erorile;
                avertismente += avertismentele;
                if (nivelCopil.HasValue && (!nivel.HasValue || nivelCopil.Value > nivel.Value))
                    nivel = nivelCopil;
            }
            // Each cached total is replaced and announced only when it differs; PictogramaProblema
            // and the badges are announced on every call.
            if (_nivelSubarbore != nivel)
            {
                _nivelSubarbore = nivel;
                Anunta(nameof(NivelSubarbore));
            }
            if (_numarEroriSubarbore != erori)
            {
                _numarEroriSubarbore = erori;
                Anunta(nameof(NumarEroriSubarbore));
            }
            if (_numarAvertismenteSubarbore != avertismente)
            {
                _numarAvertismenteSubarbore = avertismente;
                Anunta(nameof(NumarAvertismenteSubarbore));
            }
            Anunta("PictogramaProblema");
            LaSchimbareExpandare();
            return (nivel, erori, avertismente);
        }

        // Tot subarborele nodului, pornind de la el insusi.
        public IEnumerable<EntitateVM> CuDescendentii()
        {
            // Pre-order and lazy: this node first, then each child's subtree in Copii order.
            yield return this;
            foreach (var copil in Copii)
                foreach (var d in copil.CuDescendentii()) yield return d;
        }

        // Anunta modificarea pe entitate si pe toti stramosii ei.
        internal void AnuntaModificareInSus()
        {
            // EsteModificat is raised on this node and every ancestor, Rezumat only on this node.
            for (EntitateVM p = this; p != null; p = p.Parinte)
                p.Anunta(nameof(EsteModificat));
            Anunta(nameof(Rezumat));
        }

        // Reanunta afisarea entitatii, fara a vizita copiii.
        internal void AnuntaReafisare()
        {
            Anunta(nameof(Titlu));
            Anunta(nameof(Rezumat));
            Anunta("SageataModificata");
        }

        public override string ToString() => Titlu;
    }

    // GrupVM - grupare de entitati sub un titlu scurt.

    public sealed class GrupVM<T> : EntitateVM where T : EntitateVM
    {
        private readonly TipEntitate _tip;
        private readonly string _nume;
        private readonly string _pictograma;

        public System.Collections.ObjectModel.ObservableCollection<T> Elemente { get; }
            = new System.Collections.ObjectModel.ObservableCollection<T>();

        /// <summary>
        /// Parinte is set and Elemente is subscribed before any item exists, so every added item
        /// gets this group as its parent.
        /// </summary>
        public GrupVM(TipEntitate tip, string nume, string pictograma, EntitateVM parinte)
        {
            _tip = tip;
            _nume = nume;
            _pictograma = pictograma;
            Parinte = parinte;
            Elemente.CollectionChanged += LaModificareaColectiei;
        }

        // Grupul e modificat si cand din el s-au sters elemente.
        internal bool AreStergeri { get; set; }

        public override TipEntitate Tip => _tip;
        /// <summary>
        /// Example: a group named X holding 3 elements shows "X — 3 linii".
        /// </summary>
        public override string Titlu => $"{_nume} — {Elemente.Count} linii";
        public override string Pictograma => _pictograma;
        public override IEnumerable<EntitateVM> Copii => Elemente;

        public override bool EsteModificat
        {
            get
            {
                // Unlike the base, fields and EsteNou are not consulted; only deletions and the
                // elements' own state count.
                if (AreStergeri) return true;
                foreach (var copil in Elemente)
                    if (copil.EsteModificat) return true;
                return false;
            }
        }

        internal override void MarcheazaSalvat()
        {
            // AreStergeri is cleared before the base call clears the children and announces
            // EsteModificat.
            AreStergeri = false;
            base.MarcheazaSalvat();
        }

        internal void ReanuntaElemente()
        {
            // Refreshes each element's display without descending further, then the group's count
            // title.
            foreach (var e in Elemente)
                e.AnuntaReafisare();
            Anunta(nameof(Titlu));
        }

        private void LaModificareaColectiei(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Only added items are adopted; Titlu, Rezumat and EsteModificat are re-announced for
            // any change, including removals.
            if (e.NewItems != null)
                foreach (T copil in e.NewItems)
                    copil.Parinte = this;
            Anunta(nameof(Titlu));
            Anunta(nameof(Rezumat));
            Anunta(nameof(EsteModificat));
        }
    }
}
