using System;
using System.Drawing;
using System.IO;

namespace CommonCtrl
{
    /// <summary>
    /// Turns encoded image data into images.
    /// </summary>
    public static class ImageConverter
    {
        /// <summary>
        /// The image whose file (PNG, JPEG, GIF, ...) is encoded in <paramref name="base64"/>.
        /// </summary>
        public static Image FromBase64String(string base64)
        {
            // The stream stays open: the image reads from it for as long as it lives.
            return Image.FromStream(new MemoryStream(Convert.FromBase64String(base64)));
        }
    }
}
