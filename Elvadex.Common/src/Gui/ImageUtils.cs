using System;
using System.IO;
using System.Windows.Media.Imaging;
using Microsoft.Win32;

namespace Elvadex.Common.Gui
{
    /// <summary>
    /// Pictures of positions and traces, kept as JPEG bytes.
    /// </summary>
    public static class ImageUtils
    {
        /// <summary>
        /// A picture compiled as resource into an assembly, e.g. ("Elvadex.Common", "./Gui/Graphics/yes_12x12.png").
        /// </summary>
        public static BitmapImage GetBitmapFromResource(string assemblyName, string path)
        {
            return new BitmapImage(new Uri("pack://application:,,,/" + assemblyName + ";component/" + path.TrimStart('.', '/'), UriKind.Absolute));
        }

        /// <summary>
        /// Asks for a picture file; null when cancelled.
        /// </summary>
        public static string OpenPictureFile()
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Title = "Open Picture";
            dialog.Filter = "Pictures|*.jpg;*.jpeg;*.png;*.bmp;*.gif;*.tif;*.tiff";
            return dialog.ShowDialog() == true ? dialog.FileName : null;
        }

        /// <summary>
        /// The picture held as bytes; null when there are none.
        /// </summary>
        public static BitmapImage BytesToBitmapImage(byte[] bytes)
        {
            if (bytes == null || bytes.Length == 0)
                return null;
            BitmapImage image = new BitmapImage();
            using (MemoryStream stream = new MemoryStream(bytes))
            {
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = stream;
                image.EndInit();
            }
            return image;
        }

        public static byte[] LoadAndNormalizeImage(string file)
        {
            using (FileStream stream = File.OpenRead(file))
            {
                return LoadAndNormalizeImage(BitmapFrame.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad));
            }
        }

        /// <summary>
        /// The picture encoded as JPEG.
        /// </summary>
        public static byte[] LoadAndNormalizeImage(BitmapSource image)
        {
            JpegBitmapEncoder encoder = new JpegBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(image));
            using (MemoryStream stream = new MemoryStream())
            {
                encoder.Save(stream);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Asks where to save the JPEG bytes, proposing the given name; no bytes save nothing.
        /// </summary>
        public static void SaveJpgImage(byte[] jpg, string name)
        {
            if (jpg == null)
                return;

            SaveFileDialog dialog = new SaveFileDialog();
            dialog.Title = "Save Picture";
            dialog.Filter = "JPEG Picture|*.jpg";
            dialog.FileName = name + ".jpg";
            if (dialog.ShowDialog() == true)
                File.WriteAllBytes(dialog.FileName, jpg);
        }
    }
}
