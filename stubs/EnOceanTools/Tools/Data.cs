// Replacement of the maker's tools library (EnOceanTools.Data), written from the calls of OneWire Tool.
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using EnOceanTools.Views;
using UndoRedo;

namespace EnOceanTools.Data
{
    public interface IDocument<T>
    {
        T Content { get; }
        UndoRedoHistory<T> UndoRedoHistory { get; }
    }

    public abstract class Document<T> : IDocument<T>
    {
        protected Document(T content)
        {
            Content = content;
            UndoRedoHistory = new UndoRedoHistory<T>(content);
        }

        public T Content { get; }
        public UndoRedoHistory<T> UndoRedoHistory { get; }
        public abstract bool HasChanges { get; protected set; }
    }

    public interface IDocumentContainer
    {
        object Document { get; }
    }

    public static class MementoHelpers
    {
        /// <summary>Records the value of the property that the expression names (e.g. d => d.Channels[3].Label).</summary>
        public static void SavePropertyMemento<T, TValue>(this IDocument<T> document, Expression<Func<T, TValue>> property)
        {
            var member = (MemberExpression)property.Body;
            var info = (PropertyInfo)member.Member;
            var owner = Expression.Lambda<Func<T, object>>(Expression.Convert(member.Expression, typeof(object)), property.Parameters).Compile();
            SaveValueMemento<T, TValue>(document, d => (TValue)info.GetValue(owner(d)), (d, v) => info.SetValue(owner(d), v));
        }

        public static void SaveValueMemento<T, TValue>(IDocument<T> document, Func<T, TValue> getter, Action<T, TValue> setter)
        {
            document.UndoRedoHistory.Do(ValueMemento(document.Content, getter, setter));
        }

        public static IMemento<T> ValueMemento<T, TValue>(T subject, Func<T, TValue> getter, Action<T, TValue> setter)
        {
            return new ValueMemento<T, TValue>(getter(subject), getter, setter);
        }

        public static void ResetHistory<T>(IDocument<T> document) => document.UndoRedoHistory.Clear();
    }

    public class ProgressInfo
    {
        public ProgressInfo(string operation, string message, int percentage)
        {
            Operation = operation;
            Message = message;
            Percentage = percentage;
        }

        public string Operation { get; }
        public string Message { get; }
        public int Percentage { get; }
    }

    public class ProgressInfoEventArgs : EventArgs
    {
        public ProgressInfoEventArgs(ProgressInfo progressInfo)
        {
            ProgressInfo = progressInfo;
        }

        public ProgressInfo ProgressInfo { get; }

        /// <summary>Set by the listener to stop the operation.</summary>
        public bool Cancel { get; set; }
    }

    public interface IHaveProgressInfo
    {
        event EventHandler<ProgressInfoEventArgs> ProgressChanged;
    }

    public static class BackgroundWorkerBuilder
    {
        /// <summary>A worker whose reported ProgressInfo shows in a ProgressInfoView, whose Cancel cancels the worker.</summary>
        public static BackgroundWorker CreateWorkerGui(bool reportsProgress, bool supportsCancellation)
        {
            var worker = new BackgroundWorker { WorkerReportsProgress = reportsProgress, WorkerSupportsCancellation = supportsCancellation };
            ProgressInfoView view = null;
            worker.ProgressChanged += (s, e) =>
            {
                if (view == null)
                {
                    var cancel = new CancellationTokenSource();
                    cancel.Token.Register(worker.CancelAsync);
                    view = new ProgressInfoView { Owner = System.Windows.Application.Current.MainWindow, CancellationTokenSource = cancel };
                    view.Show();
                }
                if (e.UserState is ProgressInfo info)
                    view.OperationText = info.Operation + " " + info.Message;
            };
            worker.RunWorkerCompleted += (s, e) => view?.Close();
            return worker;
        }

        /// <summary>Rethrows the exception that ended the worker's work, if any.</summary>
        public static void RaiseExceptionIfNecessary(this RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
                ExceptionDispatchInfo.Capture(e.Error).Throw();
        }
    }

    /// <summary>What a worker's work ended with: nothing, or an exception.</summary>
    public class WorkerResult
    {
        public static readonly WorkerResult Null = new WorkerResult(null);
        private readonly Exception exception;

        private WorkerResult(Exception exception)
        {
            this.exception = exception;
        }

        public static WorkerResult CreateException(Exception exception) => new WorkerResult(exception);

        public void RaiseExceptionIfNecessary()
        {
            if (exception != null)
                ExceptionDispatchInfo.Capture(exception).Throw();
        }
    }
}

namespace EnOceanTools.Data.Generic
{
    public class DocumentContainer<T> : IDocumentContainer
    {
        public DocumentContainer(IDocument<T> document)
        {
            Document = document;
        }

        public object Document { get; }
    }
}
