/*
 * Swaps one set of entities for another in a document as a single undoable step. The document is
 * captured at construction. Execute and Undo mirror each other: each removes one set, adds the
 * other and rebuilds the view model.
 */
using System.Collections.Generic;
using VelviLin.Core;
using netDxf.Entities;

namespace VelviLin.Core.DxfEditor.Commands
{
    /// <summary>
    /// Comanda generică: înlocuiește un set de entități cu altul.
    /// Execute() = remove(Removed) + add(Added).
    /// Undo()    = remove(Added) + add(Removed).
    /// </summary>
    public class ReplaceEntitiesCommand : IEditorCommand
    {
        private readonly DxfEditorViewModel _vm;
        private readonly List<EntityObject> _scoase;
        private readonly List<EntityObject> _adaugate;
        private readonly string _descriere;
        private readonly netDxf.DxfDocument? _doc;

        public string Description => _descriere;

        public ReplaceEntitiesCommand(DxfEditorViewModel vm,
            List<EntityObject> removed,
            List<EntityObject> added,
            string description)
        {
            _vm = vm;
            // Both lists are copied, so caller edits after construction do not change what Execute
            // or Undo touch; the entity objects themselves are shared.
            _scoase = new List<EntityObject>(removed);
            _adaugate = new List<EntityObject>(added);
            _descriere = description;
            // Captured once, so if the view model later switches documents, this command still
            // acts on the original one.
            _doc = vm.Document;
        }

        public void Execute()
        {
            if (_doc == null) return;
            // Removal runs before addition; Undo swaps both the sets and which one goes first.
            foreach (var e in _scoase) _doc.Entities.Remove(e);
            foreach (var e in _adaugate) _doc.Entities.Add(e);
            _vm.RebuildFromDocument();
            _vm.MarcheazaModificat(_doc);
        }

        public void Undo()
        {
            if (_doc == null) return;
            foreach (var e in _adaugate) _doc.Entities.Remove(e);
            foreach (var e in _scoase) _doc.Entities.Add(e);
            // Undo rebuilds the view but does not call MarcheazaModificat.
            _vm.RebuildFromDocument();
        }
    }
}
