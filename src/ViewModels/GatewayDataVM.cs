/*
 * Base for view models fed by a gateway: it takes the gateway from the document's content once and
 * subscribes to DataRefreshed. Config refreshes go to DisplayConfig and volatile refreshes to
 * DisplayVolatile; other event types are ignored.
 */
using EnOceanTools.Data;
using Firvena.Gateway;

namespace OneWireTool.ViewModels
{
    public abstract class GatewayDataVM<TData> : DocumentVM<TData> where TData : IGateway
    {
        protected readonly TData gateway;

        public GatewayDataVM(IDocument<TData> document) : base(document)
        {
            gateway = document.Content;
            gateway.DataRefreshed += OnGatewayDataRefreshed;
        }

        protected abstract void DisplayConfig();

        protected abstract void DisplayVolatile();

        /// <summary>
        /// Runs config before volatile; subclasses call this to fill their initial state.
        /// </summary>
        protected void DisplayBoth()
        {
            this.DisplayConfig();
            this.DisplayVolatile();
        }

        protected virtual void OnGatewayDataRefreshed(object sender, DataRefreshedEventArgs e)
        {
            switch (e.EventType)
            {
                case DataRefreshedType.ConfigRefreshed: { this.DisplayConfig(); break; }
                case DataRefreshedType.VolatileRefreshed: { this.DisplayVolatile(); break; }
            }
        }
    }
}
