/*
 * Decodes a base64 string into a Bitmap; Convert throws FormatException on text that is not
 * base64.
 */
using System;
using System.Drawing;
using System.IO;

namespace EMVCreditCardCtrlCL
{
    public static class Extensions
    {
        public static Bitmap Base64StringToBitmap(this string base64String)
        {
            Bitmap bmpReturn = null;

            byte[] byteBuffer = Convert.FromBase64String(base64String);
            MemoryStream memoryStream = new MemoryStream(byteBuffer);

            memoryStream.Position = 0;

            using (Image decoded = Bitmap.FromStream(memoryStream))
            {
                // The copy keeps the result independent of the stream, which is disposed right
                // after.
                bmpReturn = new Bitmap(decoded);
            }

            memoryStream.Dispose();

            return bmpReturn;
        }
    }
}
