// Replacement of the maker's tools library (UndoRedo), written from the calls of OneWire Tool.
using System;
using System.Collections.Generic;
using EnOceanTools.Data;

namespace UndoRedo
{
    /// <summary>A saved state; restoring it returns the memento that reverses the restore.</summary>
    public interface IMemento<T>
    {
        IMemento<T> Restore(T target);
    }

    public class UndoRedoHistory<T>
    {
        private readonly T subject;
        private readonly Stack<IMemento<T>> undoStack = new Stack<IMemento<T>>();
        private readonly Stack<IMemento<T>> redoStack = new Stack<IMemento<T>>();
        private TimeConsumingMemento<T> compound;

        public UndoRedoHistory(T subject)
        {
            this.subject = subject;
        }

        public bool CanUndo => undoStack.Count > 0;
        public bool CanRedo => redoStack.Count > 0;

        public IMemento<T> PeekUndo() => CanUndo ? undoStack.Peek() : null;
        public IMemento<T> PeekRedo() => CanRedo ? redoStack.Peek() : null;

        /// <summary>Records the state saved before a change.</summary>
        public void Do(IMemento<T> memento)
        {
            if (compound != null)
            {
                compound.Add(memento, null);
                return;
            }
            undoStack.Push(memento);
            redoStack.Clear();
        }

        public void Undo() => redoStack.Push(undoStack.Pop().Restore(subject));
        public void Redo() => undoStack.Push(redoStack.Pop().Restore(subject));

        /// <summary>What is done until EndCompoundDo is one step.</summary>
        public void BeginCompoundDo() => compound = new TimeConsumingMemento<T>();

        public void EndCompoundDo()
        {
            var done = compound;
            compound = null;
            if (done.Size > 0)
                Do(done);
        }

        public void Clear()
        {
            undoStack.Clear();
            redoStack.Clear();
        }
    }

    /// <summary>Many mementos restored as one step, reporting the progress.</summary>
    public class TimeConsumingMemento<T> : IMemento<T>, IHaveProgressInfo
    {
        private readonly List<(IMemento<T> Memento, string Description)> steps = new List<(IMemento<T>, string)>();

        public event Action RestoreCompleted;
        public event EventHandler<ProgressInfoEventArgs> ProgressChanged;

        public int Size => steps.Count;

        public void Add(IMemento<T> memento, string description) => steps.Add((memento, description));

        public IMemento<T> Restore(T target)
        {
            var reverse = new TimeConsumingMemento<T> { RestoreCompleted = RestoreCompleted };
            for (int i = steps.Count - 1; i >= 0; i--)
            {
                reverse.Add(steps[i].Memento.Restore(target), steps[i].Description);
                var progress = new ProgressInfoEventArgs(new ProgressInfo("Restoring...", steps[i].Description, (steps.Count - i) * 100 / steps.Count));
                ProgressChanged?.Invoke(this, progress);
                if (progress.Cancel)
                    break;
            }
            RestoreCompleted?.Invoke();
            return reverse;
        }
    }

    internal class ValueMemento<T, TValue> : IMemento<T>
    {
        private readonly TValue value;
        private readonly Func<T, TValue> getter;
        private readonly Action<T, TValue> setter;

        internal ValueMemento(TValue value, Func<T, TValue> getter, Action<T, TValue> setter)
        {
            this.value = value;
            this.getter = getter;
            this.setter = setter;
        }

        public IMemento<T> Restore(T target)
        {
            var reverse = new ValueMemento<T, TValue>(getter(target), getter, setter);
            setter(target, value);
            return reverse;
        }
    }
}
