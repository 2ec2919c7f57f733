/*
 * Removes one layer from the view model's current Document as an undoable step. The constructor
 * finds the layer by name and collects the entities on it once. Execute then either deletes those
 * entities or moves them to layer "0", depending on the chosen mode, and only afterwards removes
 * the layer. Undo adds the same Layer object back and puts the collected entities back on it.
 */
using System.Collections.Generic;
using System.Linq;
using netDxf;
using netDxf.Entities;
using netDxf.Tables;

namespace VelviLin.Core.DxfEditor.Commands
{
    /// <summary>
    /// Șterge un layer din desen: cu entitățile lui, ori mutându-le pe layerul 0. Undo pune layerul și entitățile la loc.
    /// </summary>
    public class DeleteLayerCommand : IEditorCommand
    {
        private readonly DxfEditorViewModel _vm;
        private readonly DxfDocument _doc;
        private readonly Layer _layer;
        private readonly ModStergereLayer _mod;
        private readonly List<EntityObject> _entitati;

        public string Description => "Ștergere layer " + _layer.Name;

        public DeleteLayerCommand(DxfEditorViewModel vm, string layerName, ModStergereLayer mod)
        {
            _vm = vm;
            _doc = vm.Document;
            // Document and layer are fixed at construction, so Execute and Undo always act on this
            // drawing and this Layer object.
            _layer = _doc.Layers[layerName];
            _mod = mod;
            var d = _doc.Entities;
            // Only the entity kinds listed here are gathered. The list is built once, so a redo
            // works on the same objects.
            _entitati = d.Polylines2D.Cast<EntityObject>().Concat(d.Polylines3D).Concat(d.Lines).Concat(d.Texts).Concat(d.MTexts)
                .Concat(d.Points).Concat(d.Inserts).Concat(d.Arcs).Concat(d.Circles).Concat(d.Ellipses).Concat(d.Splines).Concat(d.Hatches)
                .Where(e => e.Layer == _layer).ToList();
        }

        public void Execute()
        {
            if (_mod == ModStergereLayer.CuEntitati)
            {
                // In CuEntitati mode the entities leave the drawing; Undo adds them back.
                foreach (var e in _entitati) _doc.Entities.Remove(e);
            }
            else
            {
                // Layer "0" is created if the drawing lacks it, so the moved entities have a layer
                // to land on.
                var layer0 = _doc.Layers["0"] ?? _doc.Layers.Add(new Layer("0"));
                foreach (var e in _entitati) e.Layer = layer0;
            }
            // The layer is removed only after its entities have been deleted or moved, so no
            // collected entity still points at it at that moment.
            _doc.Layers.Remove(_layer.Name);
            _vm.RebuildFromDocument();
            _vm.MarcheazaModificat(_doc);
        }

        public void Undo()
        {
            // The layer goes back into the table before any entity is reassigned to it.
            _doc.Layers.Add(_layer);
            foreach (var e in _entitati)
            {
                if (_mod == ModStergereLayer.CuEntitati) _doc.Entities.Add(e);
                e.Layer = _layer;
            }
            _vm.RebuildFromDocument();
        }
    }
}
