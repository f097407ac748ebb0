using System.Diagnostics;
using System.IO;
using PdfSharp.Fonts;

namespace PrivaVia.PdfSharp
{
    /// <summary>
    /// Off Windows PDFsharp finds no fonts by itself: this resolver asks fontconfig (fc-match) for the font file
    /// that stands for a family and style (Arial, Times, Courier ... get the machine's nearest match).
    /// </summary>
    public class FontconfigFontResolver : IFontResolver
    {
        public FontResolverInfo ResolveTypeface(string familyName, bool bold, bool italic)
        {
            var startInfo = new ProcessStartInfo("fc-match", $"-f %{{file}} \"{familyName}:weight={(bold ? "bold" : "regular")}:slant={(italic ? "italic" : "roman")}\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            using var process = Process.Start(startInfo);
            var file = process.StandardOutput.ReadToEnd().Trim();
            process.WaitForExit();
            return new FontResolverInfo(file);
        }

        public byte[] GetFont(string faceName) => File.ReadAllBytes(faceName);
    }
}
