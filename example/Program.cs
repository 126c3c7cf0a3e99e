using System;
using System.Globalization;
using System.IO;
using SubViewer;

namespace Example
{
    /// <summary>
    /// Loads the subtitle of a video (or a subtitle file itself), shifts and re-times it when asked,
    /// and prints it as SubRip.
    /// Usage: Example &lt;video or subtitle file&gt; [delay ms] [frame rate]
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("Usage: Example <video or subtitle file> [delay ms] [frame rate]");
                return 1;
            }
            string file = SubEngine.IsSubtitle(args[0]) ? args[0] : SubEngine.GetSubtitleFileName(args[0]);
            if (file == null)
            {
                Console.WriteLine("No subtitle found for " + args[0]);
                return 1;
            }
            var engine = new SubEngine(file);
            if (engine.Subtitles.Count > 0 && engine.Subtitles[0].KindOfSubtitle == SubEngine.KindOfSubtitle.VobSub)
            {
                engine.LoadVobSub(Path.ChangeExtension(file, ".idx"));
            }
            foreach (Subtitle subtitle in engine.Subtitles)
            {
                if (args.Length > 1)
                {
                    SubEngine.SetDelay(Convert.ToInt32(args[1]), subtitle);
                }
                if (args.Length > 2)
                {
                    SubEngine.SetFrameRate(Convert.ToDouble(args[2], CultureInfo.InvariantCulture), subtitle);
                }
                Console.WriteLine("{0}: {1}, {2} lines, {3:HH:mm:ss,fff}", subtitle.Language, subtitle.KindOfSubtitle, subtitle.Count, subtitle.Duration);
                Console.WriteLine(SubEngine.SaveSubtitle(subtitle));
            }
            return 0;
        }
    }
}
