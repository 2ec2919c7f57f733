/*
 * These commands each change one value of one entity, with undo. The generic base stores the
 * entity, the old value and the new value. Its Execute calls the subclass's Seteaza with the new
 * value, rebuilds the view model, and passes a one-item list to MarcheazaModificat. Undo calls
 * Seteaza with the old value and rebuilds. Each subclass only names its step and says which
 * property Seteaza writes.
 */
using System;
using System.Collections.Generic;
using netDxf;
using netDxf.Entities;

namespace VelviLin.Core.DxfEditor.Commands
{
    /// <summary>
    /// O schimbare a unei singure proprietăți a unei entități: valoarea veche se citește la
    /// construire, Execute pune valoarea nouă, Undo pe cea veche.
    /// </summary>
    public abstract class EditEntityValueCommand<T> : IEditorCommand
    {
        private readonly DxfEditorViewModel _vm;
        private readonly EntityObject _entitate;
        /// <summary>
        /// The value that Undo writes back. Most subclasses read it from the entity as they are
        /// constructed. The move commands take it from the caller instead.
        /// </summary>
        private readonly T _vechi;
        /// <summary>
        /// Execute writes this value, both on the first run and on every redo.
        /// </summary>
        private readonly T _nou;

        protected EditEntityValueCommand(DxfEditorViewModel vm, EntityObject entitate, T vechi, T nou)
        {
            _vm = vm;
            _entitate = entitate;
            _vechi = vechi;
            _nou = nou;
        }

        public abstract string Description { get; }

        protected abstract void Seteaza(T valoare);

        /// <summary>
        /// The value is set before the rebuild, so the rebuilt view already reflects the change.
        /// </summary>
        public void Execute()
        {
            Seteaza(_nou);
            _vm.RebuildFromDocument();
            _vm.MarcheazaModificat(new List<EntityObject> { _entitate });
        }

        /// <summary>
        /// Undo rebuilds the view but does not call MarcheazaModificat.
        /// </summary>
        public void Undo()
        {
            Seteaza(_vechi);
            _vm.RebuildFromDocument();
        }
    }

    /// <summary>
    /// The old value is text.Value, read when the command is built.
    /// </summary>
    public class EditTextValueCommand(DxfEditorViewModel vm, Text text, string valoare)
        : EditEntityValueCommand<string>(vm, text, text.Value, valoare)
    {
        public override string Description => "Editare text";
        protected override void Seteaza(string v) => text.Value = v;
    }

    public class EditMTextValueCommand(DxfEditorViewModel vm, MText text, string valoare)
        : EditEntityValueCommand<string>(vm, text, text.Value, valoare)
    {
        public override string Description => "Editare MText";
        protected override void Seteaza(string v) => text.Value = v;
    }

    /// <summary>
    /// The old value is text.Height at construction, and the new height goes in unchanged.
    /// </summary>
    public class EditTextHeightCommand(DxfEditorViewModel vm, Text text, double inaltime)
        : EditEntityValueCommand<double>(vm, text, text.Height, inaltime)
    {
        public override string Description => "Înălțime text";
        protected override void Seteaza(double v) => text.Height = v;
    }

    public class EditMTextHeightCommand(DxfEditorViewModel vm, MText text, double inaltime)
        : EditEntityValueCommand<double>(vm, text, text.Height, inaltime)
    {
        public override string Description => "Înălțime MText";
        protected override void Seteaza(double v) => text.Height = v;
    }

    /// <summary>Mută textul din (ox, oy) în (nx, ny); Z rămâne.</summary>
    public class MoveTextCommand(DxfEditorViewModel vm, Text text, double ox, double oy, double nx, double ny)
        : EditEntityValueCommand<(double, double)>(vm, text, (ox, oy), (nx, ny))
    {
        public override string Description => "Mutare text";
        /// <summary>
        /// The old position is the (ox, oy) passed in, not text.Position. Each write keeps the Z
        /// the text has at that moment, so a move from (1, 2) to (5, 6) at Z = 3 yields (5, 6, 3).
        /// </summary>
        protected override void Seteaza((double, double) v) => text.Position = new Vector3(v.Item1, v.Item2, text.Position.Z);
    }

    public class MoveMTextCommand(DxfEditorViewModel vm, MText text, double ox, double oy, double nx, double ny)
        : EditEntityValueCommand<(double, double)>(vm, text, (ox, oy), (nx, ny))
    {
        public override string Description => "Mutare MText";
        /// <summary>
        /// Same as MoveTextCommand: X and Y are replaced and Z is taken from the current position.
        /// </summary>
        protected override void Seteaza((double, double) v) => text.Position = new Vector3(v.Item1, v.Item2, text.Position.Z);
    }

    /// <summary>Pune capetele noi ale liniei.</summary>
    public class EditLinePointsCommand(DxfEditorViewModel vm, Line linie, Vector3 start, Vector3 sfarsit)
        : EditEntityValueCommand<(Vector3, Vector3)>(vm, linie, (linie.StartPoint, linie.EndPoint), (start, sfarsit))
    {
        public override string Description => "Editare capete linie";
        /// <summary>
        /// Tuple deconstruction writes both end points in one step. The old pair is read from the
        /// line at construction.
        /// </summary>
        protected override void Seteaza((Vector3, Vector3) v) => (linie.StartPoint, linie.EndPoint) = v;
    }
}
