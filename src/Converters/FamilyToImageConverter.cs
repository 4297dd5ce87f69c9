/*
 * One-way WPF converter that turns a device family byte into an icon loaded from the application's
 * packed resources. Images are loaded lazily, frozen and cached per family in a static dictionary.
 * A family without its own icon gets the shared null image, which is loaded once in the static
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using System.Windows;
using System.Windows.Media;
using Firvena.Gateway.OneWire.Modbus.Interpreted;
using System.Globalization;

namespace OneWireTool.Converters
{
    public class FamilyToImageConverter : IValueConverter
    {
        /// <summary>
        /// Pack URI of the icon folder inside this application's resources; each file name is added
        /// to it.
        /// </summary>
        private const string path = "pack://application:,,,/OneWireTool;component/Images/typeIcons/";
        private const string nullImageName = "null.png";
        /// <summary>
        /// -1 can never clash with a family key, because those come from a byte (0 to 255).
        /// </summary>
        private const int nullImageKey = -1;



        /// <summary>
        /// Shared by all converter instances, so each family's image is loaded at most once per
        /// process.
        /// </summary>
        private static readonly Dictionary<int, BitmapImage> _images = new Dictionary<int, BitmapImage>();


        static FamilyToImageConverter()
        {
            BitmapImage img;

            if (!TryLoadImage(new Uri(path + nullImageName), out img))
            {
                // If the null icon itself fails to load, an empty bitmap still fills the fallback
                // slot, so later lookups never miss it.
                img = new BitmapImage();
            }

            _images.Add(nullImageKey, img);
        }



        /// <summary>
        /// Builds the file name as "0x" plus the key in two-digit uppercase hex; for example,
        /// family 40 loads "0x28.png". When loading fails, the null image is cached under that key,
        /// so the missing file is not tried again.
        /// </summary>
        private static BitmapImage GetImage(int key)
        {
            if (!_images.ContainsKey(key))
            {
                BitmapImage img;

                if (TryLoadImage(new Uri(string.Format("{0}0x{1,0:X2}.png", path, key)), out img))
                {
                    _images.Add(key, img);
                }
                else
                {
                    _images.Add(key, _images[nullImageKey]);
                }
            }

            return _images[key];
        }
        /// <summary>
        /// Any exception from loading counts as failure, and image stays null. Freezing a loaded
        /// image lets it be shared across threads and bindings.
        /// </summary>
        private static bool TryLoadImage(Uri imgUri, out BitmapImage image)
        {
            image = null;

            try
            {
                image = new BitmapImage(imgUri);
                image.Freeze();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        #region IValueConverter members
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only a boxed byte is accepted, not other integer types, and the target must be
            // exactly ImageSource.
            if (value.GetType() != typeof(byte))
                throw new InvalidOperationException("The input type must be " + typeof(byte).FullName + " but is " + value.GetType().FullName + ".");
            if (targetType != typeof(ImageSource))
                throw new InvalidOperationException("The target type must be " + typeof(ImageSource).FullName + " but is " + targetType.FullName + ".");

            // The byte is widened to int to match the dictionary key type.
            int key = System.Convert.ToInt32(value);

            return GetImage(key);
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
        #endregion
    }
}
