/*
 * Setting Image calls OnImageChanged, which decodes the new bytes into a BitmapImage and makes it
 * the control's Source; setting null clears the Source.
 */
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;

namespace Elvadex.Common.Gui.Controls
{
    /// <summary>
    /// Shows a picture given as encoded image bytes (e.g. JPEG or PNG); null shows nothing.
    /// </summary>
    public class BitmapImageControl : System.Windows.Controls.Image
    {
        public static readonly DependencyProperty ImageProperty = DependencyProperty.Register(nameof(Image), typeof(byte[]),
            typeof(BitmapImageControl), new PropertyMetadata(null, OnImageChanged));

        public byte[] Image
        {
            get { return (byte[])GetValue(ImageProperty); }
            set { SetValue(ImageProperty, value); }
        }

        private static void OnImageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Stays null when the bytes are null, so the Source assignment below clears the shown
            // picture.
            BitmapImage bitmap = null;
            var bytes = (byte[])e.NewValue;
            if (bytes != null)
            {
                bitmap = new BitmapImage();
                using (var stream = new MemoryStream(bytes))
                {
                    bitmap.BeginInit();
                    // OnLoad decodes the whole stream during EndInit, so the MemoryStream can be
                    // disposed at the end of the using block while the bitmap stays usable.
                    bitmap.CacheOption = BitmapCacheOption.OnLoad;
                    bitmap.StreamSource = stream;
                    bitmap.EndInit();
                }
            }
            ((BitmapImageControl)d).Source = bitmap;
        }
    }
}
