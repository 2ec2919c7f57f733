// Stands in for the netDxf package's DrawingEntities: the entities of the model and paper space,
// in file order. Only the members VelviLin calls.
using System.Collections.Generic;
using System.Linq;
using netDxf.Entities;

namespace netDxf.Collections
{
    public sealed class DrawingEntities
    {
        internal readonly List<EntityObject> All = new List<EntityObject>();
        private readonly HashSet<EntityObject> _set = new HashSet<EntityObject>();
        private readonly DxfDocument _document;

        internal DrawingEntities(DxfDocument document) { _document = document; }

        // Copies, so the caller may add and remove entities while going through them.
        public IEnumerable<Polyline2D> Polylines2D => All.OfType<Polyline2D>().ToList();
        public IEnumerable<Polyline3D> Polylines3D => All.OfType<Polyline3D>().ToList();
        public IEnumerable<Line> Lines => All.OfType<Line>().ToList();
        public IEnumerable<Text> Texts => All.OfType<Text>().ToList();
        public IEnumerable<MText> MTexts => All.OfType<MText>().ToList();
        public IEnumerable<Point> Points => All.OfType<Point>().ToList();
        public IEnumerable<Insert> Inserts => All.OfType<Insert>().ToList();
        public IEnumerable<Arc> Arcs => All.OfType<Arc>().ToList();
        public IEnumerable<Circle> Circles => All.OfType<Circle>().ToList();
        public IEnumerable<Ellipse> Ellipses => All.OfType<Ellipse>().ToList();
        public IEnumerable<Spline> Splines => All.OfType<Spline>().ToList();
        public IEnumerable<Hatch> Hatches => All.OfType<Hatch>().ToList();

        /// <summary>Adds the entity; its layer joins the document's layers (or is replaced by the one of the same name).</summary>
        public void Add(EntityObject entity)
        {
            if (entity == null || !_set.Add(entity)) return;
            if (entity.Document != null && entity.Document != _document)
                entity.Raw = entity.Raw?.Select(EntityObject.Detached).ToList();
            entity.Document = _document;
            entity.Layer = entity.Layer == null ? _document.Layers["0"] ?? _document.Layers.Add(new Tables.Layer("0")) : _document.Layers.Add(entity.Layer);
            All.Add(entity);
        }

        public bool Remove(EntityObject entity)
        {
            if (entity == null || !_set.Remove(entity)) return false;
            All.Remove(entity);
            return true;
        }

        internal void Load(EntityObject entity)
        {
            _set.Add(entity);
            entity.Document = _document;
            All.Add(entity);
        }
    }
}
