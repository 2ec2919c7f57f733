/*
 * Gives a set of text entities one shared rotation, and on undo restores each entity's own earlier
 * rotation. The constructor filters and deduplicates the inputs and snapshots their rotations at
 * that moment, not when Execute first runs.
 */
using System.Collections.Generic;
using System.Linq;
using VelviLin.Core;
using netDxf.Entities;

namespace VelviLin.Core.DxfEditor.Commands
{
    /// <summary>
    /// Setează aceeași rotație pentru textele DXF date. Undo restaurează rotațiile vechi.
    /// </summary>
    public class RotateTextsCommand : IEditorCommand
    {
        private readonly DxfEditorViewModel _vm;
        private readonly List<EntityObject> _texte;
        private readonly double _noua;
        private readonly Dictionary<EntityObject, double> _vechi = new();

        /// <summary>
        /// The count in the plural text is taken after filtering, so it can be smaller than the
        /// number of entities passed in.
        /// </summary>
        public string Description => _texte.Count == 1
            ? baa.cal.BaQ()
            : baa.cal.BaP() + _texte.Count + baa.cal.Bap();

        public RotateTextsCommand(DxfEditorViewModel vm, IEnumerable<EntityObject> texte, double rotatieNoua)
        {
            _vm = vm;
            // Entities rejected by ManerRotireText.AreManer are dropped and duplicates removed, so
            // each text is rotated once and has exactly one saved value in _vechi.
            _texte = texte.Where(e => ManerRotireText.AreManer(e)).Distinct().ToList();
            _noua = rotatieNoua;
            foreach (var e in _texte)
                _vechi[e] = ManerRotireText.Rotatie(e);
        }

        public void Execute()
        {
            foreach (var e in _texte)
                ManerRotireText.SeteazaRotatie(e, _noua);
            _vm.RebuildFromDocument();
            // Unlike the other two commands, this marks the affected entities as modified rather
            // than a document.
            _vm.MarcheazaModificat(_texte);
        }

        public void Undo()
        {
            foreach (var e in _texte)
                ManerRotireText.SeteazaRotatie(e, _vechi[e]);
            _vm.RebuildFromDocument();
        }
    }
}
