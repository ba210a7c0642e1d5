/*
 * Extension methods that convert between a System.Drawing Bitmap and a WPF BitmapImage by
 * round-tripping through an in-memory stream. PNG is the intermediate format in one direction and
 * BMP in the other.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Media.Imaging;

namespace CalraNix.Controls.Notification
{
    internal static class ImagingExtension
    {
        /// <summary>
        /// Converts to bitmapimage.
        /// </summary>
        /// <param name="bitmap">The bitmap.</param>
        /// <returns>Bitmap value</returns>
        public static BitmapImage ToBitmapImage(this Bitmap bitmap)
        {
            using (var memory = new MemoryStream())
            {
                bitmap.Save(memory, ImageFormat.Png);
                // The stream is rewound so the decoder reads the PNG from its first byte.
                memory.Position = 0;

                var bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                bitmapImage.StreamSource = memory;
                // OnLoad decodes the whole image at EndInit, so the BitmapImage stays usable after
                // the using block disposes the stream.
                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapImage.EndInit();

                return bitmapImage;
            }
        }

        public static Bitmap ToBitmap(this BitmapImage bitmapImage)
        {
            using (MemoryStream outStream = new MemoryStream())
            {
                BitmapEncoder enc = new BmpBitmapEncoder();
                enc.Frames.Add(BitmapFrame.Create(bitmapImage));
                enc.Save(outStream);
                // The outer Bitmap copies the stream-backed inner one, so the returned image does
                // not depend on the stream disposed on return.
                Bitmap bitmap = new Bitmap(new Bitmap(outStream));

                return bitmap;    
            }
        }        
    }
}
