using System.IO;
using PdfSharp.Fonts;

namespace Moneris320CL
{
    /// <summary>
    /// The fonts of the PDF receipt: the PDF library finds no system fonts by itself off Windows, so
    /// every family the receipt asks for (a monospaced one) is read from the DejaVu Sans Mono files
    /// of /usr/share/fonts/truetype/dejavu, in regular or bold.
    /// </summary>
    internal class DejaVuFontResolver : IFontResolver
    {
        private const string FontFolder = "/usr/share/fonts/truetype/dejavu";

        /// <summary>
        /// Installs the resolver when this assembly is loaded, before any receipt is drawn.
        /// </summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Install()
        {
            if (GlobalFontSettings.FontResolver == null && Directory.Exists(FontFolder))
            {
                GlobalFontSettings.FontResolver = new DejaVuFontResolver();
            }
        }

        /// <summary>
        /// The DejaVu Sans Mono face for the weight asked (italic is not used by the receipt).
        /// </summary>
        public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic)
        {
            return new FontResolverInfo(isBold ? "DejaVuSansMono-Bold" : "DejaVuSansMono");
        }

        /// <summary>
        /// The font file of the face.
        /// </summary>
        public byte[] GetFont(string faceName)
        {
            return File.ReadAllBytes(Path.Combine(FontFolder, faceName + ".ttf"));
        }
    }
}

namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// Marks a method the compiler runs as the module's initializer (the attribute .NET Framework lacks).
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    internal sealed class ModuleInitializerAttribute : Attribute
    {
    }
}
