using System;
using System.Collections.Generic;
using System.Linq;

namespace VelviLin.Core.PdfEditor
{
    /// <summary>
    /// Inserează o serie de pagini la un anumit index.
    /// Implementat pentur "Adăugare Pagini" sau "Inserare din alt document".
    /// </summary>
    public class InsertPagesCommand : PdfCommand
    {
        private List<PdfPageItem> _pagini;
        private int _index;
        private IReadOnlyList<PdfPageItem> _noi;

        public InsertPagesCommand(List<PdfPageItem> pagini, int index, IReadOnlyList<PdfPageItem> noi)
        {
            _pagini = pagini;
            _index = index;
            _noi = noi;
        }

        public override void Execute()
        {
            // Undo removes exactly _noi.Count items from _index, so the list must not change
            // between Execute and Undo.
            _pagini.InsertRange(_index, _noi);
        }

        public override void Undo()
        {
            _pagini.RemoveRange(_index, _noi.Count);
        }
    }

    /// <summary>
    /// Șterge o singură pagină.
    /// </summary>
    public class RemovePageCommand : PdfCommand
    {
        private List<PdfPageItem> _pagini;
        private PdfPageItem _stearsa;
        private int _index;

        public RemovePageCommand(List<PdfPageItem> pagini, PdfPageItem pagina)
        {
            _pagini = pagini;
            _stearsa = pagina;
        }

        public override void Execute()
        {
            // The index is looked up again on each Execute, so a redo after other changes still
            // finds the page; Undo reinserts it at that same index.
            _index = _pagini.IndexOf(_stearsa);
            _pagini.RemoveAt(_index);
        }

        public override void Undo()
        {
            _pagini.Insert(_index, _stearsa);
        }
    }

    /// <summary>
    /// Mută o pagină pe o altă poziție.
    /// </summary>
    public class MovePageCommand : PdfCommand
    {
        private List<PdfPageItem> _pagini;
        private int _from;
        private int _to;
        private int _destinatie;

        public MovePageCommand(List<PdfPageItem> pagini, int din, int la)
        {
            _pagini = pagini;
            _from = din;
            _to = la;
        }

        public override void Execute()
        {
            var item = _pagini[_from];
            _pagini.RemoveAt(_from);
            // Removing the source first shifts every later index down by one, so a target after
            // the source is reduced by one. Example: from 1 to 4 in five pages puts the page at
            // index 3.
            _destinatie = _to > _from ? _to - 1 : _to;
            _pagini.Insert(_destinatie, item);
        }

        public override void Undo()
        {
            // Undo reads the page from the index Execute actually used, not from _to, then puts it
            // back at its old place.
            var item = _pagini[_destinatie];
            _pagini.RemoveAt(_destinatie);
            _pagini.Insert(_from, item);
        }
    }

    /// <summary>
    /// Rotește o pagină individuală.
    /// </summary>
    public class RotatePageCommand : PdfCommand
    {
        private PdfPageItem _pagina;
        private int _grade;

        public RotatePageCommand(PdfPageItem pagina, int grade)
        {
            _pagina = pagina;
            _grade = grade;
        }

        public override void Execute()
        {
            // Undo subtracts the same angle, so a rotation followed by its undo returns the page
            // to its previous angle.
            _pagina.Rotation = Normalizeaza(_pagina.Rotation + _grade);
        }

        public override void Undo()
        {
            _pagina.Rotation = Normalizeaza(_pagina.Rotation - _grade);
        }

        /// <summary>
        /// This keeps the angle in 0..359 even for negative sums. Example: 90 - 180 = -90 gives
        /// 270.
        /// </summary>
        private static int Normalizeaza(int a) => ((a % 360) + 360) % 360;
    }

    /// <summary>
    /// Șterge mai multe pagini deodată.
    /// </summary>
    public class RemovePagesCommand : PdfCommand
    {
        private List<PdfPageItem> _pagini;
        private readonly List<PdfPageItem> _sterse;
        private List<(int Index, PdfPageItem Item)> _pozitii;

        public RemovePagesCommand(List<PdfPageItem> pagini, IEnumerable<PdfPageItem> sterse)
        {
            _pagini = pagini;
            _sterse = sterse.ToList();
            _pozitii = new List<(int, PdfPageItem)>();
        }

        public override void Execute()
        {
            // Pages not in the list are dropped, and the rest are sorted by index so that Undo can
            // put them back in ascending order.
            _pozitii = _sterse
                .Select(p => (Index: _pagini.IndexOf(p), Item: p))
                .Where(x => x.Index >= 0)
                .OrderBy(x => x.Index)
                .ToList();

            foreach (var (_, item) in _pozitii)
                _pagini.Remove(item);
        }

        public override void Undo()
        {
            foreach (var (index, item) in _pozitii)
                _pagini.Insert(Math.Min(index, _pagini.Count), item);
        }
    }

    /// <summary>
    /// Roteste mai multe pagini deodata (cu acelasi unghi relativ).
    /// </summary>
    public class RotatePagesCommand : PdfCommand
    {
        private int _grade;
        private readonly List<PdfPageItem> _pagini;

        public RotatePagesCommand(IEnumerable<PdfPageItem> pagini, int grade)
        {
            _grade = grade;
            _pagini = pagini.ToList();
        }

        public override void Execute()
        {
            foreach (var pagina in _pagini)
                pagina.Rotation = Normalizeaza(pagina.Rotation + _grade);
        }

        public override void Undo()
        {
            foreach (var pagina in _pagini)
                pagina.Rotation = Normalizeaza(pagina.Rotation - _grade);
        }

        private static int Normalizeaza(int a) => ((a % 360) + 360) % 360;
    }

    /// <summary>
    /// Muta mai multe pagini selectate impreuna.
    /// </summary>
    public class MovePagesCommand : PdfCommand
    {
        private List<PdfPageItem> _pagini;
        private int _la;
        private readonly List<PdfPageItem> _mutate;
        private List<(int Index, PdfPageItem Item)> _initial;
        private int _destinatie;

        public MovePagesCommand(List<PdfPageItem> pagini, IEnumerable<PdfPageItem> mutate, int la)
        {
            _pagini = pagini;
            _la = la;
            _mutate = mutate.ToList();
            _initial = new List<(int, PdfPageItem)>();
        }

        public override void Execute()
        {
            // Snapshot pozitii initiale
            _initial = _mutate
                .Select(p => (Index: _pagini.IndexOf(p), Item: p))
                .Where(x => x.Index >= 0)
                .OrderBy(x => x.Index)
                .ToList();

            // Calculeaza noul index tinta (in coord. dupa scoaterea tuturor celor mutate).
            // _la e index in collectia curenta (cu toate inca prezente).
            var nrMutateInFata = _initial.Count(x => x.Index < _la);
            // Pages being moved that sit before the target leave a gap, so the target drops by
            // that many. Example: moving pages 1 and 2 to 5 gives a target of 3.
            _destinatie = _la - nrMutateInFata;

            // Scoate toate mutate (in ordinea pozitiilor initiale)
            foreach (var (_, item) in _initial)
                _pagini.Remove(item);

            // Insereaza in pozitie tinta muland mutate-urile in ordine initiala
            _destinatie = Math.Clamp(_destinatie, 0, _pagini.Count);
            _pagini.InsertRange(_destinatie, _initial.Select(x => x.Item));
        }

        public override void Undo()
        {
            // Scoate din destinatie pana la (initial.Count) elemente
            _pagini.RemoveRange(_destinatie, _initial.Count);
            // Reinsereaza la pozitiile initiale (in ordine crescatoare pentru a pastra indicii corecti)
            foreach (var (index, item) in _initial)
                _pagini.Insert(Math.Min(index, _pagini.Count), item);
        }
    }

    /// <summary>
    /// Compune mai multe comenzi intr-una singura.
    /// Execute() în ordine, Undo() în ordine inversă.
    /// </summary>
    public class ComandaCompusa : PdfCommand
    {
        private PdfCommand[] _comenzi;

        public ComandaCompusa(params PdfCommand[] comenzi)
        {
            _comenzi = comenzi;
        }

        /// <summary>
        /// Combines the pages reported by all the inner commands and removes duplicates, so a page
        /// counts once even if several steps touch it.
        /// </summary>
        public override IEnumerable<PdfPageItem> PaginiDesenate
            => _comenzi.SelectMany(c => c.PaginiDesenate).Distinct();

        /// <summary>
        /// This is true only when every inner command is true; with no inner commands it is also
        /// true.
        /// </summary>
        public override bool DoarAdnotari
            => _comenzi.All(c => c.DoarAdnotari);

        public override void Execute()
        {
            foreach (var cmd in _comenzi)
                cmd.Execute();
        }

        public override void Undo()
        {
            // Undo runs in reverse order, so each command sees the list as it was right after its
            // own Execute.
            for (int i = _comenzi.Length - 1; i >= 0; i--)
                _comenzi[i].Undo();
        }
    }

    /// <summary>Snapshot complet al „bazei" canoniche - vezi <see cref="RebazareCommand"/>.</summary>
    public sealed record StareBaza(
        byte[]? Continut,
        Motor.DocumentPdfium? Document,
        List<PdfPageItem> Pagini,
        int NumarSemnaturi,
        bool EsteCriptat);

    /// <summary>
    /// Comanda de aliniere (rebaseline): inlocuieste intreaga baza canonica cu alta.
    /// Undo revine la baza anterioara.
    /// </summary>
    public class RebazareCommand : PdfCommand
    {
        private PdfEditorViewModel _vm;
        private StareBaza _veche;
        private StareBaza _noua;

        public RebazareCommand(PdfEditorViewModel vm, StareBaza veche, StareBaza noua)
        {
            _vm = vm;
            _veche = veche;
            _noua = noua;
        }

        /// <summary>
        /// Both states are held whole, so redo and undo just apply one snapshot or the other.
        /// </summary>
        public override void Execute() => _vm.AplicaStarea(_noua);
        public override void Undo() => _vm.AplicaStarea(_veche);
    }
}
