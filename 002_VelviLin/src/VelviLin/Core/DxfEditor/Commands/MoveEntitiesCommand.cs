/*
 * These are undoable geometry edits. MoveEntitiesCommand shifts a set of entities by a fixed
 * offset through DxfEditorViewModel.OffsetEntity, and undoes the shift by applying the negated
 * offset. MoveVertexCommand reuses the generic single-value command to set one polyline vertex.
 */
using System.Collections.Generic;
using netDxf;
using netDxf.Entities;

namespace VelviLin.Core.DxfEditor.Commands
{
    /// <summary>Mută entitățile cu (dx, dy); Undo le mută înapoi.</summary>
    public class MoveEntitiesCommand : IEditorCommand
    {
        private readonly DxfEditorViewModel _vm;
        private readonly List<EntityObject> _entitati;
        private readonly double _dx, _dy;

        public string Description => "Mutare " + _entitati.Count + " entități";

        public MoveEntitiesCommand(DxfEditorViewModel vm, List<EntityObject> entitati, double dx, double dy)
        {
            _vm = vm;
            // The list is copied, so later changes to the caller's list do not change what this
            // command moves.
            _entitati = new List<EntityObject>(entitati);
            _dx = dx;
            _dy = dy;
        }

        public void Execute()
        {
            // Moving by (2, -1) and undoing with (-2, 1) returns each entity to its start.
            foreach (var e in _entitati) DxfEditorViewModel.OffsetEntity(e, _dx, _dy);
            _vm.RebuildFromDocument();
            _vm.MarcheazaModificat(_entitati);
        }

        public void Undo()
        {
            foreach (var e in _entitati) DxfEditorViewModel.OffsetEntity(e, -_dx, -_dy);
            _vm.RebuildFromDocument();
        }
    }

    /// <summary>Mută un vârf al poliliniei în punctul dat.</summary>
    public class MoveVertexCommand(DxfEditorViewModel vm, Polyline2D poly, int index, Vector2 nou)
        : EditEntityValueCommand<Vector2>(vm, poly, poly.Vertexes[index].Position, nou)
    {
        public override string Description => "Mutare vertex";
        /// <summary>
        /// The index is read again on every Seteaza, and the old position was read from that vertex
        /// at construction.
        /// </summary>
        protected override void Seteaza(Vector2 v) => poly.Vertexes[index].Position = v;
    }
}
