/*
 * Base for view models tied to a document: it rejects a null document and gives subclasses
 * GenerateEvent, which raises PropertyChanged for a named property when anyone is subscribed.
 */
using System.ComponentModel;
using EnOceanTools.Data;

namespace OneWireTool.ViewModels
{
    public abstract class DocumentVM<TData> : INotifyPropertyChanged
    {

        public DocumentVM(IDocument<TData> document)
        {
            this.document = document ?? throw new System.ArgumentNullException(nameof(document), "The document parameter can't be null.");
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void GenerateEvent(string property)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }

        
        protected readonly IDocument<TData> document;
    }
}
