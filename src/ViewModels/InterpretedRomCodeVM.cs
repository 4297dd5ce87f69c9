/*
 * Standalone view model, not tied to a document, that shows a ROM code with derived family and
 * description text. Each assignment recomputes both and raises change events for RomCode, Family
 * and Description.
 */
using System.ComponentModel;
using Firvena.Gateway.OneWire.Modbus;
using Firvena.Gateway.OneWire.Modbus.Interpreted;

namespace OneWireTool.ViewModels
{
    public class InterpretedRomCodeVM : INotifyPropertyChanged
    {
        /// <summary>
        /// Starts with no ROM code, so Family and Description are empty strings.
        /// </summary>
        public InterpretedRomCodeVM() : this(null)
        {

        }

        public InterpretedRomCodeVM(RomCode romCode)
        {
            this.SetRomCode(romCode);
        }

        public RomCode RomCode {
            get => this._romCode;
            set {
                this.SetRomCode(value);
            } 
        }

        public string Family => this._family;

        public string Description => this._description;

        public string Image => this._image;

        public event PropertyChangedEventHandler PropertyChanged;

        protected void GenerateEvent(string property)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }

        private void SetRomCode(RomCode romCode)
        {
            this._romCode = romCode;
            // Null is allowed and clears the derived text.
            if(romCode == null) {
                this._family = "";
                this._description = "";
            } else {
                // Two uppercase hex digits with a 0x prefix; for example, family 10 gives "0x0A".
                this._family = string.Format("0x{0,0:X2}", romCode.Family);
                // Fixed text, whatever the family byte.
                this._description = "Temperature sensor DS18B20 or DS18B20.";
            }

            this.GenerateEvent("RomCode");
            this.GenerateEvent("Family");
            this.GenerateEvent("Description");
        }

        private RomCode _romCode;
        private string _family;
        private string _description;
        private string _image;
    }
}
