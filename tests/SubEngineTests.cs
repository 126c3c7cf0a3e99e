using System;
using System.IO;
using System.Text;
using Xunit;

namespace SubViewer.Tests
{
    /// <summary>
    /// One class, so that no two tests run at once: the engine keeps the detected kind in a static field.
    /// </summary>
    public class SubEngineTests : IDisposable
    {
        private const string SubRip = "1\r\n00:00:01,000 --> 00:00:03,500\r\nHello\r\nworld\r\n\r\n2\r\n00:00:05,000 --> 00:00:06,000\r\nBye\r\n";
        private const string Notes = "Buy milk\nCall Bob at 10\n";

        private readonly string _folder = Directory.CreateTempSubdirectory("subengine").FullName;

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        private string Write(string name, string text, Encoding encoding = null)
        {
            string file = Path.Combine(_folder, name);
            File.WriteAllText(file, text, encoding ?? new UTF8Encoding(false));
            return file;
        }

        private static DateTime At(double seconds)
        {
            return new DateTime((long)Math.Round(seconds * TimeSpan.TicksPerSecond));
        }

        #region Loading

        [Fact]
        public void LoadsSubRip()
        {
            Subtitle subtitle = Assert.Single(new SubEngine(Write("a.srt", SubRip)).Subtitles);
            Assert.Equal(SubEngine.KindOfSubtitle.SubRip, subtitle.KindOfSubtitle);
            Assert.Equal("[NOT SPECIFIED]", subtitle.Language);
            Assert.Equal(2, subtitle.Count);
            Assert.Equal(At(1), subtitle[0].Start);
            Assert.Equal(At(3.5), subtitle[0].Stop);
            Assert.Equal("Hello\nworld", subtitle[0].Sentence);
            Assert.Equal("Bye", subtitle[1].Sentence);
        }

        [Fact]
        public void LoadsSami()
        {
            var engine = new SubEngine(Write("a.smi", "<SAMI>\n<BODY>\n<SYNC Start=1000><P Class=ENCC>Hello SAMI\n<SYNC Start=2500><P Class=ENCC>&nbsp;\n" +
                                                      "<SYNC Start=3000><P Class=ENCC>Two<br>lines\n<SYNC Start=4000><P Class=ENCC>&nbsp;\n</BODY>\n</SAMI>\n"));
            Subtitle subtitle = Assert.Single(engine.Subtitles);
            Assert.Equal(SubEngine.KindOfSubtitle.Sami, subtitle.KindOfSubtitle);
            Assert.Equal("[NOT SPECIFIED]", subtitle.Language);
            Assert.Equal(2, subtitle.Count);
            Assert.Equal(At(1), subtitle[0].Start);
            Assert.Equal(At(2.5), subtitle[0].Stop);
            Assert.Equal("Hello SAMI", subtitle[0].Sentence);
            Assert.Equal("Two\nlines", subtitle[1].Sentence);
        }

        [Fact]
        public void LoadsSubViewerWithHundredths()
        {
            Subtitle subtitle = Assert.Single(new SubEngine(Write("a.sub", "00:00:01.20,00:00:03.00\nHello[br]SubViewer\n\n")).Subtitles);
            Assert.Equal(SubEngine.KindOfSubtitle.SubViewer, subtitle.KindOfSubtitle);
            Assert.Equal(At(1.2), subtitle[0].Start);
            Assert.Equal(At(3), subtitle[0].Stop);
            Assert.Equal("Hello\nSubViewer", subtitle[0].Sentence);
        }

        [Fact]
        public void LoadsMicroDVDWholeLines()
        {
            Subtitle subtitle = Assert.Single(new SubEngine(Write("a.sub", "{25}{75}Hello MicroDVD\n{100}{150}Two|lines\n")).Subtitles);
            Assert.Equal(SubEngine.KindOfSubtitle.MicroDVD, subtitle.KindOfSubtitle);
            Assert.Equal(At(1), subtitle[0].Start);
            Assert.Equal(At(3), subtitle[0].Stop);
            Assert.Equal("Hello MicroDVD", subtitle[0].Sentence);
            Assert.Equal("Two\nlines", subtitle[1].Sentence);
            Assert.Equal("Hello txt", new SubEngine(Write("a.txt", "{25}{75}Hello txt\n")).Subtitles[0][0].Sentence);
        }

        [Fact]
        public void LoadsSubStationAlphaText()
        {
            Subtitle subtitle = Assert.Single(new SubEngine(Write("a.ssa", "[Events]\nFormat: Marked, Start, End, Style, Name, MarginL, MarginR, MarginV, Effect, Text\n" +
                                                                          "Dialogue: Marked=0,0:00:05.50,0:00:07.00,Default,,0000,0000,0000,,Hello, world\n")).Subtitles);
            Assert.Equal(SubEngine.KindOfSubtitle.SubStationAlpha, subtitle.KindOfSubtitle);
            Assert.Equal(At(5.5), subtitle[0].Start);
            Assert.Equal(At(7), subtitle[0].Stop);
            Assert.Equal("Hello, world", subtitle[0].Sentence);
        }

        [Fact]
        public void LoadsLyrics()
        {
            Subtitle subtitle = Assert.Single(new SubEngine(Write("a.lrc", "[ti:Song]\n[00:01.50]First line\n[00:04.00]Second line\n")).Subtitles);
            Assert.Equal(SubEngine.KindOfSubtitle.Lyrics, subtitle.KindOfSubtitle);
            Assert.Equal(2, subtitle.Count);
            Assert.Equal(At(1.5), subtitle[0].Start);
            Assert.Equal(At(3.9), subtitle[0].Stop);
            Assert.Equal("First line", subtitle[0].Sentence);
            Assert.Equal(At(6), subtitle[1].Stop);
        }

        [Fact]
        public void LoadsEachVobSubLanguage()
        {
            string file = Write("v.idx", "# VobSub index file, v7 (do not modify this line!)\nid: en, index: 0\n# alt: English\n" +
                                         "timestamp: 00:00:01:001, filepos: 000000000\ntimestamp: 00:00:05:500, filepos: 000001800\n" +
                                         "id: fr, index: 1\n# alt: French\ntimestamp: 00:00:02:000, filepos: 000002000\n");
            var engine = new SubEngine(file);
            engine.LoadVobSub(file);
            Assert.Equal(2, engine.Subtitles.Count);
            Subtitle english = engine.Subtitles["English"];
            Assert.Equal(2, english.Count);
            Assert.Equal(At(1.001), english[0].Start);
            Assert.Equal("000000000", english[0].BitmapPosition);
            Assert.Equal(At(5.5), english[1].Start);
            Assert.Equal("000001800", english[1].BitmapPosition);
            SubItem french = Assert.Single(engine.Subtitles["French"]);
            Assert.Equal(At(2), french.Start);
            Assert.Equal("000002000", french.BitmapPosition);
        }

        [Fact]
        public void ReadsTheEncodingOfTheByteOrderMark()
        {
            var engine = new SubEngine(Write("u.srt", "1\n00:00:01,000 --> 00:00:02,000\nCafé déjà vu\n", Encoding.Unicode));
            Assert.Equal("Café déjà vu", engine.Subtitles[0][0].Sentence);
        }

        [Fact]
        public void VobSubIndexGivesAnEmptyPlaceholder()
        {
            Subtitle subtitle = Assert.Single(new SubEngine(Path.Combine(_folder, "x.idx")).Subtitles);
            Assert.Equal(SubEngine.KindOfSubtitle.VobSub, subtitle.KindOfSubtitle);
            Assert.Empty(subtitle);
        }

        [Fact]
        public void PlainTextGivesNoSubtitle()
        {
            Assert.Empty(new SubEngine(Write("notes.txt", Notes)).Subtitles);
        }

        #endregion

        #region Detection

        [Fact]
        public void DetectsSubtitleFiles()
        {
            Assert.True(SubEngine.IsSubtitle(Write("micro.txt", "{25}{75}text\n")));
            Assert.False(SubEngine.IsSubtitle(Write("notes.txt", Notes)));
            Assert.False(SubEngine.IsSubtitle(Write("video.avi", "")));
            Assert.False(SubEngine.IsSubtitleVobSub(Write("pair.idx", "")));
            Write("pair.sub", "");
            Assert.True(SubEngine.IsSubtitleVobSub(Path.Combine(_folder, "pair.idx")));
            Assert.Equal("*.srt;*.sub;*.smi;*.sami;*.ssa;*.txt;*.idx;*.lrc", SubEngine.GetSubtitleExtensions());
        }

        [Fact]
        public void FindsTheSubtitleOfAVideo()
        {
            string movie = Write("movie.avi", "");
            Write("movie.srt", SubRip);
            Write("movie.txt", Notes);
            Assert.Equal(Path.Combine(_folder, "movie.srt"), SubEngine.GetSubtitleFileName(movie));
            string clip = Write("clip.avi", "");
            Write("clip.txt", Notes);
            Assert.Null(SubEngine.GetSubtitleFileName(clip));
            string film = Write("film.avi", "");
            Write("film.sub", "");
            Write("film.idx", "");
            Assert.Equal(Path.Combine(_folder, "film.idx"), SubEngine.GetSubtitleFileName(film));
        }

        #endregion

        #region Saving and timing

        [Fact]
        public void SavesSubRip()
        {
            var engine = new SubEngine(Write("a.srt", SubRip));
            Assert.Equal("1\n00:00:01,000 --> 00:00:03,500\nHello\nworld\n\n2\n00:00:05,000 --> 00:00:06,000\nBye\n\n",
                         SubEngine.SaveSubtitle(engine.Subtitles[0]));
        }

        [Fact]
        public void DelayMovesBothEnds()
        {
            Subtitle subtitle = SubEngine.SetDelay(1500, new SubEngine(Write("a.srt", SubRip)).Subtitles[0]);
            Assert.Equal(At(2.5), subtitle[0].Start);
            Assert.Equal(At(5), subtitle[0].Stop);
        }

        [Fact]
        public void FrameRateRescalesTimes()
        {
            var engine = new SubEngine(Write("a.srt", SubRip));
            Assert.Equal(25, engine.FrameRate);
            SubEngine.SetFrameRate(23.976, engine.Subtitles[0]);
            Assert.Equal(23.976, engine.FrameRate);
            Assert.Equal(25 / 23.976, TimeSpan.FromTicks(engine.Subtitles[0][0].Start.Ticks).TotalSeconds, 6);
            Assert.Equal(3.5 * 25 / 23.976, TimeSpan.FromTicks(engine.Subtitles[0][0].Stop.Ticks).TotalSeconds, 6);
        }

        #endregion

        #region Finding

        [Fact]
        public void FindsTheLinesAtAPosition()
        {
            Subtitle subtitle = new SubEngine(Write("a.srt", SubRip)).Subtitles[0];
            Assert.Equal("Hello\nworld", Assert.Single(subtitle.GetCurrentPosition(TimeSpan.FromSeconds(2))).Sentence);
            Assert.Empty(subtitle.GetCurrentPosition(TimeSpan.FromSeconds(4)));
            Assert.Null(new Subtitle().GetCurrentPosition(TimeSpan.Zero));
            Assert.Equal(At(6), subtitle.Duration);
            Assert.Equal(3723, new Subtitle { new SubItem { Stop = At(3723) } }.Seconds);
        }

        [Fact]
        public void FindsASubtitleByLanguage()
        {
            var subtitles = new Subtitles { new Subtitle("English"), new Subtitle("French") };
            Assert.Same(subtitles[1], subtitles["FRENCH"]);
            Assert.Null(subtitles["German"]);
        }

        #endregion
    }
}
