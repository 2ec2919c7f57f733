/*
 * These commands reassign the layer or the colour of a group of entities as undoable steps. Each
 * constructor drops nulls and duplicates, then records every entity's current value in a
 * dictionary keyed by the entity. Execute applies the new value to each entity, asks the view
 * model to rebuild, and passes the entities to MarcheazaModificat. Undo writes the recorded values
 * back and rebuilds, without calling MarcheazaModificat.
 */
using System.Collections.Generic;
using System.Linq;
using netDxf;
using netDxf.Entities;
using netDxf.Tables;

namespace VelviLin.Core.DxfEditor.Commands
{
    /// <summary>
    /// Mută entitățile pe layerul dat (creat în desenul fiecăreia dacă lipsește). Undo le
    /// întoarce pe layerele vechi.
    /// </summary>
    public class ChangeMultipleEntitiesLayerCommand : IEditorCommand
    {
        private readonly DxfEditorViewModel _vm;
        private readonly List<EntityObject> _entitati;
        private readonly string _layerNou;
        /// <summary>
        /// Holds the Layer object each entity had at construction. Undo puts back these same
        /// objects, not layers looked up again by name.
        /// </summary>
        private readonly Dictionary<EntityObject, Layer> _vechi = new();

        public string Description => "Schimbare layer → " + _layerNou;

        public ChangeMultipleEntitiesLayerCommand(DxfEditorViewModel vm, List<EntityObject> entitati, string layerNou)
        {
            _vm = vm;
            // Removing duplicates keeps the dictionary keys unique, so one entity is recorded
            // once. Removing nulls keeps null out of the dictionary and out of the loops.
            _entitati = entitati.Where(e => e != null).Distinct().ToList();
            _layerNou = layerNou;
            foreach (var e in _entitati) _vechi[e] = e.Layer;
        }

        public void Execute()
        {
            foreach (var e in _entitati)
            {
                // The layer is resolved in the drawing that owns this entity, so a selection that
                // spans the main drawing and a reference gets a matching layer inside each
                // drawing.
                var doc = _vm.DocumentulEntitatii(e);
                // When no layer of that name exists in the drawing yet, a new Layer is added and
                // the entity uses the returned one.
                e.Layer = doc.Layers[_layerNou] ?? doc.Layers.Add(new Layer(_layerNou));
            }
            _vm.RebuildFromDocument();
            _vm.MarcheazaModificat(_entitati);
        }

        public void Undo()
        {
            foreach (var e in _entitati) e.Layer = _vechi[e];
            _vm.RebuildFromDocument();
        }
    }

    /// <summary>Dă entităților culoarea dată (ori ByLayer). Undo le pune culorile vechi.</summary>
    public class ChangeMultipleEntitiesColorCommand : IEditorCommand
    {
        private readonly DxfEditorViewModel _vm;
        private readonly List<EntityObject> _entitati;
        private readonly AciColor _culoare;
        /// <summary>
        /// The colour each entity had at construction, restored by Undo.
        /// </summary>
        private readonly Dictionary<EntityObject, AciColor> _vechi = new();

        public string Description => "Schimbare culoare";

        public ChangeMultipleEntitiesColorCommand(DxfEditorViewModel vm, List<EntityObject> entitati, AciColor culoare)
        {
            _vm = vm;
            _entitati = entitati.Where(e => e != null).Distinct().ToList();
            _culoare = culoare;
            foreach (var e in _entitati) _vechi[e] = e.Color;
        }

        public void Execute()
        {
            foreach (var e in _entitati) e.Color = _culoare;
            _vm.RebuildFromDocument();
            _vm.MarcheazaModificat(_entitati);
        }

        public void Undo()
        {
            foreach (var e in _entitati) e.Color = _vechi[e];
            _vm.RebuildFromDocument();
        }
    }
}
