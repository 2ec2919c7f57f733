/*
 * Joins consecutive points into DXF line segments on a named layer as one undoable editor command.
 * Execute builds the lines, adds them to the target document, records them in _created and
 * refreshes the view model. Undo removes exactly the recorded lines and refreshes again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using VelviLin.Core;
using netDxf;
using netDxf.Entities;
using netDxf.Tables;
using Point = System.Windows.Point;

namespace VelviLin.Core.DxfEditor.Commands
{
    /// <summary>
    /// Adaugă linii cu punctele date pe un layer dat.
    /// </summary>
    public class AddLinesCommand : IEditorCommand
    {
        private readonly DxfEditorViewModel _vm;
        private readonly List<Point> _points;
        private readonly string _layerName;
        private readonly DxfDocument _doc;
        private readonly List<Line> _created = new();
        /// <summary>
        /// The choice between the two texts depends on how many lines the last Execute created, so
        /// it can change after each run.
        /// </summary>
        public string Description => _created.Count == 1 ? baa.cal.BaJ() : baa.cal.Bai();

        public AddLinesCommand(DxfEditorViewModel vm, List<Point> points, string layerName, DxfDocument? tinta = null)
        {
            _vm = vm;
            // The list is copied, so later changes by the caller do not alter what Execute draws.
            _points = new List<Point>(points);
            _layerName = layerName;
            // An explicit target document wins; otherwise the view model's document at
            // construction time is used. That can still be null, which Execute and Undo check.
            _doc = tinta ?? vm.Document!;
        }

        public IReadOnlyList<Line> Adaugate => _created;

        public void Execute()
        {
            if (_doc == null) return;
            // An unknown layer name falls back to a second layer instead of being created.
            var layer = _doc.Layers.Contains(_layerName) ? _doc.Layers[_layerName] : _doc.Layers[baa.cal.Gy()];
            // Clearing first means a redo after Undo records only the new Line objects it adds.
            _created.Clear();
            for (int i = 1; i < _points.Count; i++)
            {
                var a = _points[i - 1]; var b = _points[i];
                // Near-duplicate neighbours within 1e-9 are skipped: (0,0),(0,0),(5,0) yields one
                // line from (0,0) to (5,0). With fewer than two points nothing is added, but the
                // rebuild and the modified mark still run.
                if (Math.Abs(a.X - b.X) < 1e-9 && Math.Abs(a.Y - b.Y) < 1e-9) continue;
                var line = new Line(new netDxf.Vector2(a.X, a.Y), new netDxf.Vector2(b.X, b.Y)) { Layer = layer };
                _doc.Entities.Add(line);
                _created.Add(line);
            }
            _vm.RebuildFromDocument();
            _vm.MarcheazaModificat(_doc);
        }

        public void Undo()
        {
            if (_doc == null) return;
            foreach (var ln in _created) _doc.Entities.Remove(ln);
            _vm.RebuildFromDocument();
        }
    }
}
