/*
 * One-way WPF binding converter that colours a value by its gateway error code: pale green for no
 * error, pale red for the listed failure codes and white for any other code.
 */
using Firvena.Gateway.OneWire.Modbus.Interpreted;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace OneWireTool.Converters
{
    public class ErrorCodeToBrushConverter : IValueConverter
    {
        /// <summary>
        /// Created once and shared by every converter instance and binding.
        /// </summary>
        public static readonly Brush clError;
        public static readonly Brush clOk;

        static ErrorCodeToBrushConverter()
        {
            clError = new SolidColorBrush(Color.FromRgb(255, 215, 215));
            clOk = new SolidColorBrush(Color.FromRgb(215, 255, 215));

            // Freezing makes the brushes immutable, so they can be shared across bindings and
            // threads without change tracking.
            clError.Freeze();
            clOk.Freeze();
        }

        #region IValueConverter implementation

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value must be a boxed ErrorCode of exactly this type, and the target must be
            // exactly Brush; anything else throws instead of falling back to a colour.
            if (value.GetType() != typeof(ErrorCode))
                throw new InvalidOperationException("The input type must be " + typeof(ErrorCode).FullName + " but is " + value.GetType().FullName + ".");
            if (targetType != typeof(Brush))
                throw new InvalidOperationException("The target type must be " + typeof(Brush).FullName + " but is " + targetType.FullName + ".");

            switch ((ErrorCode)value)
            {
                case ErrorCode.noError:
                    return clOk;
                case ErrorCode.timeout:
                case ErrorCode.invalidFamily:
                case ErrorCode.crcError:
                case ErrorCode.noDeviceFound:
                case ErrorCode.wrongCommand:
                    return clError;
                default:
                    // Codes outside the listed cases get a neutral white background rather than an
                    // error colour.
                    return Brushes.White;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Conversion back is not supported; the converter only works with one-way bindings.
            throw new NotImplementedException();
        }

        #endregion
    }
}
