using System;
using System.Globalization;
using System.IO;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace SELDELOR.Genie.Kiosk.Shared.Resources
{
    /// <summary>
    /// Converts a base64 encoded string to a bitmap image.
    /// </summary>
    public class Base64ImageConverter : IValueConverter
    {
        /// <summary>
        /// Converts a base64 encoded string to a BitMapImage.
        /// </summary>
        /// <param name="value">The base64 encoded string.</param>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null and non-string values give no image.
            if (!(value is string image))
            {
                return null;
            }

            if (string.IsNullOrEmpty(value.ToString()))
            {
                return null;
            }
            var actualFile = new BitmapImage();
            actualFile.BeginInit();
            // StreamSource must be set between BeginInit and EndInit. Text that is not valid
            // base64 throws FormatException here.
            actualFile.StreamSource = new MemoryStream(System.Convert.FromBase64String(image));
            actualFile.EndInit();
            return actualFile;
        }

        /// <summary>
        /// Images are never converted back, so only one-way bindings can use this converter.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
