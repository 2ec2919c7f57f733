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
            _doc = tinta ?? vm.Document;
        }

        public IReadOnlyList<EntityObject> Adaugate => _entitati;

        public void Execute()
        {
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

        /// <summary>Mută entitatea cu (dx, dy) în coordonate DXF.</summary>
        public static void Deplaseaza(EntityObject e, double dx, double dy)
        {
            switch (e)
            {
                case Polyline2D p:
                    foreach (var v in p.Vertexes) v.Position = new Vector2(v.Position.X + dx, v.Position.Y + dy);
                    break;
                case Line l:
                    l.StartPoint = new Vector3(l.StartPoint.X + dx, l.StartPoint.Y + dy, l.StartPoint.Z);
                    l.EndPoint = new Vector3(l.EndPoint.X + dx, l.EndPoint.Y + dy, l.EndPoint.Z);
                    break;
                case Text t:
                    t.Position = new Vector3(t.Position.X + dx, t.Position.Y + dy, t.Position.Z);
                    break;
                case MText m:
                    m.Position = new Vector3(m.Position.X + dx, m.Position.Y + dy, m.Position.Z);
                    break;
                case Point pt:
                    pt.Position = new Vector3(pt.Position.X + dx, pt.Position.Y + dy, pt.Position.Z);
                    break;
                case Insert i:
                    i.Position = new Vector3(i.Position.X + dx, i.Position.Y + dy, i.Position.Z);
                    break;
            }
        }
    }
}
