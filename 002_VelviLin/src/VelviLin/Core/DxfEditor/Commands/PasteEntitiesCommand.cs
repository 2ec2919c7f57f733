/*
 * Adds a list of entities to one drawing as an undoable step. The target is the given drawing, or
 * the view model's Document when none is given. Undo removes the same objects again.
 */
using System.Collections.Generic;
using netDxf;
using netDxf.Entities;

namespace VelviLin.Core.DxfEditor.Commands
{
    /// <summary>
    /// Adaugă entitățile date în desen (plansa ori desenul-țintă al unei referințe).
    /// Undo le scoate.
    /// </summary>
    public class PasteEntitiesCommand : IEditorCommand
    {
        private readonly DxfEditorViewModel _vm;
        private readonly List<EntityObject> _entitati;
        private readonly DxfDocument? _doc;

        public string Description => "Lipire " + _entitati.Count + " entități";

        public PasteEntitiesCommand(DxfEditorViewModel vm, List<EntityObject> entitati, DxfDocument? tinta)
        {
            _vm = vm;
            _entitati = new List<EntityObject>(entitati);
            // The target is fixed here. A later change of vm.Document does not redirect this
            // command.
            _doc = tinta ?? vm.Document;
        }

        /// <summary>
        /// Exposes the same list that Execute adds, in its original order.
        /// </summary>
        public IReadOnlyList<EntityObject> Adaugate => _entitati;

        public void Execute()
        {
            // With no target drawing, both Execute and Undo do nothing.
            if (_doc == null) return;
            foreach (var e in _entitati) _doc.Entities.Add(e);
            _vm.RebuildFromDocument();
            _vm.MarcheazaModificat(_doc);
        }

        public void Undo()
        {
            if (_doc == null) return;
            foreach (var e in _entitati) _doc.Entities.Remove(e);
            _vm.RebuildFromDocument();
        }
    }
}
