using System.Collections.Generic;
using System.Linq;
using netDxf;
using netDxf.Entities;

namespace VelviLin.Core.DxfEditor.Commands
{
    /// <summary>
    /// Șterge entitățile date, fiecare din desenul ei (plansa ori o referință). Undo le pune la loc.
    /// </summary>
    public class DeleteEntitiesCommand : IEditorCommand
    {
        private readonly DxfEditorViewModel _vm;
        private readonly List<(EntityObject Entitate, DxfDocument Doc)> _sterse;

        public string Description => "Ștergere " + _sterse.Count + " entități";

        public DeleteEntitiesCommand(DxfEditorViewModel vm, List<EntityObject> entitati)
        {
            _vm = vm;
            // The owning drawing is found now, while every entity is still in it.
            _sterse = entitati.Where(e => e != null).Distinct().Select(e => (e, vm.DocumentulEntitatii(e))).ToList();
        }

        public void Execute()
        {
            foreach (var (e, doc) in _sterse) doc?.Entities.Remove(e);
            _vm.RebuildFromDocument();
            foreach (var doc in _sterse.Select(s => s.Doc).Distinct().Where(d => d != null))
                _vm.MarcheazaModificat(doc);
        }

        public void Undo()
        {
            foreach (var (e, doc) in _sterse) doc?.Entities.Add(e);
            _vm.RebuildFromDocument();
        }
    }
}
