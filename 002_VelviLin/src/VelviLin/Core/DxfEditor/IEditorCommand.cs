/*
 * Undo and redo history for drawing edits. A command runs through Execute and goes onto the undo
 * stack. Undo pops it, reverses it and moves it to the redo stack. Redo runs it again and moves it
 * back. A new Execute empties the redo stack, so the history stays linear. Changed fires after
 * every operation that changes the stacks, and also after Clear.
 */
using System.Collections.Generic;

namespace VelviLin.Core.DxfEditor
{
    /// <summary>O modificare a desenului care se poate anula și reface.</summary>
    public interface IEditorCommand
    {
        string Description { get; }
        void Execute();
        void Undo();
    }

    /// <summary>Stivele de anulare / refacere ale editorului DXF.</summary>
    public class EditorCommandManager
    {
        private readonly Stack<IEditorCommand> _undo = new();
        private readonly Stack<IEditorCommand> _redo = new();

        public event Action? Changed;

        public bool CanUndo => _undo.Count > 0;
        public bool CanRedo => _redo.Count > 0;
        public string? UndoDescription => CanUndo ? _undo.Peek().Description : null;
        public string? RedoDescription => CanRedo ? _redo.Peek().Description : null;

        /// <summary>Rulează comanda și o pune pe stiva de anulare; refacerile vechi se pierd.</summary>
        public void Execute(IEditorCommand command)
        {
            command.Execute();
            _undo.Push(command);
            // Redo entries depend on the state they were undone from. For example, after undoing A
            // and then executing B, redoing A is no longer possible.
            _redo.Clear();
            Changed?.Invoke();
        }

        public void Undo()
        {
            if (!CanUndo) return;
            var c = _undo.Pop();
            c.Undo();
            _redo.Push(c);
            Changed?.Invoke();
        }

        public void Redo()
        {
            if (!CanRedo) return;
            var c = _redo.Pop();
            // Redo calls Execute again, so a command's Execute must still work when rerun after
            // its own Undo.
            c.Execute();
            _undo.Push(c);
            Changed?.Invoke();
        }

        public void Clear()
        {
            _undo.Clear();
            _redo.Clear();
            Changed?.Invoke();
        }
    }
}
