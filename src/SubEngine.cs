using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections.Generic;

namespace SubViewer
{
    public class SubEngine
    {
        #region Enum subtitle type

        public enum KindOfSubtitle
        {
            Unknown,
            SubRip,
            SubViewer,
            Sami,
            VobSub,
            SubStationAlpha,
            MicroDVD,
            Lyrics
        }

        #endregion

        #region List of extensions

        public static List<string> extensions = new List<string> {
                                                                        ".srt",
                                                                        ".sub",
                                                                        ".smi", ".sami",
                                                                        ".ssa",
                                                                        ".txt",
                                                                        ".idx",
                                                                        ".lrc"
                                                                 };
        #endregion

        #region private field

        private static KindOfSubtitle _kindOfSubtitle;

        #endregion

        #region Public static Method

        public static string GetSubtitleExtensions()
        {
            StringBuilder stringBuilder = new StringBuilder();
            foreach (string extension in extensions)
            {
                stringBuilder.Append("*");
                stringBuilder.Append(extension);
                stringBuilder.Append(";");
            }
            if (stringBuilder.Length > 0)
            {
                stringBuilder = stringBuilder.Remove(stringBuilder.Length - 1, 1);
            }
            return stringBuilder.ToString();
        }
        #endregion

        #region Constructor and Public Method
        /// <summary>
        /// Frame rate of subtitle
        /// </summary>
        public double FrameRate
        {
            // Returns 25 only when the collection itself is null; an empty collection throws on
            // index 0, as does the setter.
            get
            {
                if (Subtitles == null)
                {
                    return 25;
                }
                return Subtitles[0].FrameRate;
            }
            set
            {
                Subtitles[0].FrameRate = value;
            }
        }
        /// <summary>
        /// Constructor: define the type of subtitle file and load it
        /// </summary>
        /// <param name="file">file name of subtitle</param>
        public SubEngine(string file)
        {
            // Must run before LoadSubtitle, which dispatches on the static kind set here.
            GetTypeOfSubtitle(file);
            Subtitles = new Subtitles();
            Subtitle subtitle = LoadSubtitle(file);
            if (subtitle != null)
            {
                Subtitles.Add(subtitle);
            }
        }
        /// <summary>
        /// Subtitles collection
        /// </summary>
        public Subtitles Subtitles { get; set; }
        #endregion

        #region Static Methods

        /// <summary>
        /// Stores the result in a shared static field that LoadSubtitle reads afterwards, so
        /// detection and loading must run in this order and are not independent across instances or
        /// threads.
        /// </summary>
        public static void GetTypeOfSubtitle(string file)
        {
            _kindOfSubtitle = KindOfSubtitle.Unknown;
            var fileInfo = new FileInfo(file);
            string extension = fileInfo.Extension.ToLower();
            switch (extension)
            {
                case ".srt":
                    //Subrip
                    _kindOfSubtitle = KindOfSubtitle.SubRip;
                    break;
                case ".sub":
                    //vobsub or microDVD
                    if (IsSubtitleMicroDVD(file))
                    {
                        _kindOfSubtitle = KindOfSubtitle.MicroDVD;
                    }
                    if (_kindOfSubtitle == KindOfSubtitle.Unknown)
                    {
                        _kindOfSubtitle = (IsSubtitleVobSub(file)) ? KindOfSubtitle.VobSub : KindOfSubtitle.SubViewer;
                    }
                    break;
                case ".smi":
                case ".sami":
                    //sami
                    _kindOfSubtitle = KindOfSubtitle.Sami;
                    break;
                case ".idx":
                    //vobsub
                    _kindOfSubtitle = KindOfSubtitle.VobSub;
                    break;
                case ".ssa":
                    //substation alpha
                    _kindOfSubtitle = KindOfSubtitle.SubStationAlpha;
                    break;
                case ".lrc":
                    _kindOfSubtitle = KindOfSubtitle.Lyrics;
                    break;
                // A .txt that is not MicroDVD stays Unknown, so LoadSubtitle returns null and the
                // constructor adds nothing.
                case ".txt":
                    if (IsSubtitleMicroDVD(file))
                    {
                        _kindOfSubtitle = KindOfSubtitle.MicroDVD;
                    }
                    break;
            }
        }

        /// <summary>
        /// Lists files starting with the video's base name and returns the path from the last
        /// accepted candidate in directory order; null when none qualify.
        /// </summary>
        public static string GetSubtitleFileName(string videoFileName)
        {
            string file = null;
            var fileInfo = new FileInfo(videoFileName);
            string extension = fileInfo.Extension.ToLower();
            string name = fileInfo.Name.Substring(0, (fileInfo.Name.Length - extension.Length));
            string[] files = null;
            if (fileInfo.DirectoryName != null)
            {
                files = Directory.GetFiles(fileInfo.DirectoryName, name + "*");
            }
            var strFilesSubtitle = new List<string>();
            if (files != null)
            {
                foreach (string s in files)
                {
                    if (extensions.Exists(s1 => s1.CompareTo(new FileInfo(s).Extension.ToLower()) == 0))
                    {
                        strFilesSubtitle.Add(s);
                    }
                }
            }
            if (strFilesSubtitle.Count > 0)
            {
                foreach (string s in strFilesSubtitle)
                {
                    fileInfo = new FileInfo(s);
                    string candidate = fileInfo.FullName;
                    extension = fileInfo.Extension.ToLower();
                    if (extensions.Exists(s1 => s1.CompareTo(extension) == 0))
                    {
                        if (extension == ".txt")
                        {
                            //microDVD
                            if (!IsSubtitleMicroDVD(candidate))
                            {
                                candidate = null;
                            }
                        }
                        else if (extension == ".sub"
                                && File.Exists(fileInfo.FullName.Substring(0, (fileInfo.FullName.Length - extension.Length)) + ".idx"))
                        {
                            candidate = fileInfo.FullName.Substring(0, (fileInfo.FullName.Length - extension.Length)) + ".idx";
                        }
                    }
                    else
                    {
                        candidate = null;
                    }
                    if (candidate != null)
                    {
                        file = candidate;
                    }
                }
            }
            return file;
        }

        public static bool IsSubtitle(string fileName)
        {
            var fileInfo = new FileInfo(fileName);
            string ext = fileInfo.Extension.ToLower();
            if (extensions.Exists(s1 => s1.CompareTo(ext) == 0))
            {
                if (ext == ".txt" && !IsSubtitleMicroDVD(fileName))
                {
                    return false;
                }
                return true;
            }
            return false;
        }

        public static bool IsSubtitleVobSub(string fileName)
        {
            var fileInfo = new FileInfo(fileName);
            // True only when both the .sub and the .idx of the same base name exist, whatever
            // extension the given file has.
            string subFile = fileInfo.FullName.Substring(0, (fileInfo.FullName.Length - fileInfo.Extension.Length)) + ".sub";
            string idxFile = fileInfo.FullName.Substring(0, (fileInfo.FullName.Length - fileInfo.Extension.Length)) + ".idx";
            if (File.Exists(subFile) && File.Exists(idxFile))
            {
                return true;
            }
            return false;
        }

        private static bool IsSubtitleMicroDVD(string fileName)
        {
            bool isSubtitle = false;
            try
            {
                int line = 0;
                using (var sr = new StreamReader(fileName, Encoding.Default))
                {
                    while (sr.Peek() != -1)
                    {
                        string strLine = sr.ReadLine().Trim();
                        bool isMicroDvd = false;
                        if (!String.IsNullOrEmpty(strLine))
                        {
                            var regEx = new Regex(@"{([\d]+)}\s?{([\d]+)}");
                            isMicroDvd = regEx.IsMatch(strLine);
                        }
                        if (isMicroDvd)
                        {
                            List<DateTime> list = null;
                            if (!String.IsNullOrEmpty(strLine))
                            {
                                var regEx = new Regex(@"{([\d]+)}\s?{([\d]+)}");
                                foreach (Match match in regEx.Matches(strLine))
                                {
                                    int iStart = Convert.ToInt32(match.Groups[1].Value);
                                    int iStop = Convert.ToInt32(match.Groups[2].Value);

                                    // calculation to transform img in timecode
                                    double start = iStart / 25;
                                    double stop = iStop / 25;
                                    var ts1 = TimeSpan.FromSeconds(start);
                                    var ts2 = TimeSpan.FromSeconds(stop);
                                    var timeStart = new DateTime(ts1.Ticks);
                                    var timeStop = new DateTime(ts2.Ticks);
                                    if (list == null)
                                    {
                                        list = new List<DateTime>();
                                    }
                                    list.Add(timeStart);
                                    list.Add(timeStop);
                                }
                            }
                            // Detection needs exactly two times on one line, i.e. a single
                            // {start}{stop} pair; a line with two pairs gives four entries and is
                            // not accepted.
                            if (list != null && list.Count == 2)
                            {
                                isSubtitle = true;
                                break;
                            }
                        }
                        line++;
                        // Only about the first hundred lines are scanned, so a MicroDVD file whose
                        // first timed line lies deeper is not recognised.
                        if (line > 100)
                        {
                            break;
                        }
                    }
                }
            }
            catch
            {
                isSubtitle = false;
            }
            return isSubtitle;
        }

        #endregion

        #region Loading methods

        /// <summary>
        /// Returns null for Unknown; VobSub gets an empty placeholder subtitle because its timings
        /// come only through LoadVobSub.
        /// </summary>
        private Subtitle LoadSubtitle(string file)
        {
            Subtitle subtitle = null;
            if (_kindOfSubtitle != KindOfSubtitle.Unknown)
            {
                if (_kindOfSubtitle == KindOfSubtitle.SubRip ||
                    _kindOfSubtitle == KindOfSubtitle.SubViewer)
                {
                    subtitle = LoadSubRip(file);
                }
                else if (_kindOfSubtitle == KindOfSubtitle.Sami)
                {
                    subtitle = LoadSami(file);
                }
                else if (_kindOfSubtitle == KindOfSubtitle.MicroDVD)
                {
                    subtitle = LoadMicroDVD(file);
                }
                else if (_kindOfSubtitle == KindOfSubtitle.VobSub)
                {
                    subtitle = new Subtitle("UNKNOWN");
                }
                else if (_kindOfSubtitle == KindOfSubtitle.SubStationAlpha)
                {
                    subtitle = LoadSubStationAlpha(file);
                }
                else if (_kindOfSubtitle == KindOfSubtitle.Lyrics)
                {
                    subtitle = LoadLyrics(file);
                }
                if (subtitle != null) subtitle.KindOfSubtitle = _kindOfSubtitle;
            }
            return subtitle;
        }

        private Subtitle LoadLyrics(string file)
        {
            var subtitle = new Subtitle {Language = "[NOT SPECIFIED]"};
            using (var sr = new StreamReader(file, GetFileEncoding(file)))
            {
                while (sr.Peek() != -1)
                {
                    string line = sr.ReadLine().Trim();
                    if (IsTiming(line))
                    {
                        List<DateTime> lstTiming = ConvertTiming(line);
                        if (lstTiming != null && lstTiming.Count == 1)
                        {
                            // The text is whatever follows the last ']', so several time tags on
                            // one line keep only the final text, yet only lines giving exactly one
                            // time are kept.
                            string[] items = line.Split(']');
                            string strLine = " ";
                            if (items.Length > 0)
                            {
                                strLine = items[items.Length - 1].Replace("\\n", "\n").Replace("<br>", "\n").Replace("|", "\n");
                            }

                            var subItem = new SubItem { Start = lstTiming[0], Stop = lstTiming[0], Sentence = strLine };
                            subtitle.Add(subItem);
                        }
                    }
                }
            }
            // Stop times are derived after reading: e.g. next marker at 00:10.500 gives stop
            // 00:10.400; a marker at or below 99 ms is used as is so the stop never goes negative.
            // Markers are not sorted first, so out-of-order lines can get a stop before their
            // start.
            for (int i = 0; i < subtitle.Count; i++)
            {
                DateTime stopTime;

                // each line stops shortly before the next marker, the last one after two seconds
                if (subtitle.Count - 1 > i)
                {
                    DateTime nextMarkerTime = subtitle[i + 1].Start;
                    if (nextMarkerTime.CompareTo(new DateTime(1, 1, 1, 0, 0, 0, 99)) > 0)
                    {
                        stopTime = nextMarkerTime.AddMilliseconds(-100);
                    }
                    else
                    {
                        stopTime = nextMarkerTime;
                    }
                }
                else
                {
                    // The last line has no next marker, so it is shown for two seconds.
                    stopTime = subtitle[i].Start.AddSeconds(2);
                }
                subtitle[i].Stop = stopTime;
            }

            return subtitle;
        }
        public Subtitle LoadSubRip(string file)
        {
            var subtitle = new Subtitle {Language = "[NOT SPECIFIED]"};
            using (var sr = new StreamReader(file, GetFileEncoding(file)))
            {
                while (sr.Peek() != -1)
                {
                    string line = sr.ReadLine().Trim();
                    if (IsTiming(line))
                    {
                        List<DateTime> lstTiming = ConvertTiming(line);
                        if (lstTiming != null && lstTiming.Count == 2)
                        {
                            var sb = new StringBuilder();
                            // Text runs until the first empty line or end of file; the trailing
                            // newline is removed below, which throws if a timing line is followed
                            // directly by a blank line.
                            while (sr.Peek() != -1)
                            {
                                string s = sr.ReadLine();
                                if (String.IsNullOrEmpty(s))
                                {
                                    break;
                                }
                                sb.Append(s.Replace("[br]", "\n").Replace("<br>", "\n")).Replace("&nbsp;", " ").Append("\n");
                            }

                            var subItem = new SubItem
                                        {
                                            Start = lstTiming[0],
                                            Stop = lstTiming[1],
                                            Sentence = (sb.Remove(sb.Length - 1, 1)).ToString()
                                        };

                            subtitle.Add(subItem);
                        }
                    }
                }
            }
            subtitle.Sort((t1, t2) => t1.Start.CompareTo(t2.Start));
            return subtitle;
        }
       
        public Subtitle LoadSami(string file)
        {
            var subtitle = new Subtitle {Language = "[NOT SPECIFIED]"};
            using (var sr = new StreamReader(file, GetFileEncoding(file)))
            {
                while (sr.Peek() != -1)
                {
                    string line = sr.ReadLine().Trim();
                    var regEx = new Regex("<sync[\\s]*start=[\\\"]?([\\d]*)[\\\"\\s]?>(?:<[\\w\\d\\s=\\\"]*>)?(.[^\\r]*)(?:<[\\w\\d\\s\\r\\n=\\\"]*>)?", RegexOptions.IgnoreCase);
                    if (regEx.IsMatch(line))
                    {
                        Match match = regEx.Match(line);
                        if (match.Groups.Count > 1)
                        {
                            int ms = Convert.ToInt32(match.Groups[1].Value);
                            // A sync at 0 ms is skipped entirely, so a cue starting at time zero
                            // is dropped.
                            if (ms != 0)
                            {
                                TimeSpan ts = TimeSpan.FromMilliseconds(ms);
                                var timeStart = new DateTime(ts.Ticks);
                                var sentence = match.Groups[2].Value;
                                if (
                                    ((sentence.ToLower().Replace("&nbsp;", "") == "<br>") || (String.IsNullOrEmpty(sentence.Trim()))))
                                {
                                    sentence = null;
                                }
                                else
                                {
                                    sentence = sentence.Replace("<br>", "\n").Replace("&nbsp;", " ");
                                }

                                /* read next line */
                                while (sr.Peek() != -1)
                                {
                                    line = sr.ReadLine().Trim();
                                    if ((regEx.IsMatch(line)))
                                    {
                                        break;
                                    }
                                }
                                /* create item*/
                                match = regEx.Match(line);
                                DateTime timeStop = default(DateTime);
                                // Groups.Count is fixed by the pattern, so this holds even on a
                                // failed match; an empty group then makes Convert.ToInt32 throw.
                                if (match.Groups.Count > 1)
                                {
                                    ms = Convert.ToInt32(match.Groups[1].Value);
                                    timeStop = new DateTime(TimeSpan.FromMilliseconds(ms).Ticks);
                                    if (sentence == null)
                                    {
                                        sentence = match.Groups[2].Value.Replace("<br>", "\n").Replace("&nbsp;", " ");
                                    }
                                }
                                // A cue whose stop would be time zero is not added.
                                if (timeStop != default(DateTime))
                                {
                                    var subItem = new SubItem
                                                {
                                                    Start = timeStart, Stop = timeStop, Sentence = sentence
                                                };
                                    subtitle.Add(subItem);
                                }
                            }
                        }
                    }
                }
            }
            subtitle.Sort((t1, t2) => t1.Start.CompareTo(t2.Start));
            return subtitle;
        }
        
        
        
        public void LoadVobSub(string file)
        {
            Subtitles = new Subtitles();
            string fileContent;
            using (var sr = new StreamReader(file, GetFileEncoding(file)))
            {
                fileContent = sr.ReadToEnd();
            }
            // Each "# alt:" header starts a language, whose entries run up to the next header.
            var regEx = new Regex("# alt: [\\w]*");
            int language = 0;
            foreach (Match match in regEx.Matches(fileContent))
            {
                var subtitle = new Subtitle(match.Value.Replace("# alt:", "").Trim());
                language++;
                int alt = 0;
                using (var sr = new StreamReader(file, GetFileEncoding(file)))
                {
                    while (sr.Peek() != -1)
                    {
                        string line = sr.ReadLine().Trim();
                        if (line.IndexOf("# alt:") != -1 && ++alt > language)
                        {
                            break;
                        }
                        if (alt == language && IsTiming(line))
                        {
                            List<DateTime> lstTiming = ConvertTiming(line);
                            if (lstTiming != null && lstTiming.Count == 1)
                            {
                                // The text after "filepos:" is kept as the bitmap position; no
                                // Stop time is set for these items.
                                var subItem = new SubItem { Start = lstTiming[0], BitmapPosition = line.Substring(line.IndexOf("filepos:") + "filepos:".Length).Trim() };
                                subtitle.Add(subItem);
                            }
                        }
                    }
                }
                Subtitles.Add(subtitle);
            }
        }
        public Subtitle LoadSubStationAlpha(string file)
        {
            var subtitle = new Subtitle {Language = "[NOT SPECIFIED]"};
            using (var sr = new StreamReader(file, GetFileEncoding(file)))
            {
                while (sr.Peek() != -1)
                {
                    string line = sr.ReadLine().Trim();
                    if (IsTiming(line))
                    {
                        List<DateTime> lstTiming = ConvertTiming(line);
                        if (lstTiming != null && lstTiming.Count == 2)
                        {
                            // The text is the tenth comma field, commas and all.
                            string[] items = line.Split(new[] { ',' }, 10);
                            string strLine = " ";
                            if (items.Length > 0)
                            {
                                strLine = items[items.Length - 1].Replace("\\n", "\n");
                            }
                            var subItem = new SubItem
                                        {
                                            Start = lstTiming[0],
                                            Stop = lstTiming[1],
                                            Sentence = strLine
                                        };
                            subtitle.Add(subItem);
                        }
                    }
                }
            }
            subtitle.Sort((t1, t2) => t1.Start.CompareTo(t2.Start));
            return subtitle;
        }
        public Subtitle LoadMicroDVD(string file)
        {
            return LoadMicroDVD(file, 25.0d);
        }

        public Subtitle LoadMicroDVD(string file, double fps)
        {
            var subtitle = new Subtitle {Language = "[NOT SPECIFIED]"};
            using (var sr = new StreamReader(file, GetFileEncoding(file)))
            {
                while (sr.Peek() != -1)
                {
                    string line = sr.ReadLine().Trim();
                    if (IsTiming(line))
                    {
                        List<DateTime> lstTiming = ConvertTiming(line, fps);
                        if (lstTiming != null && lstTiming.Count == 2)
                        {
                            string[] items = line.Split('}');
                            string strLine = " ";
                            if (items.Length > 0)
                            {
                                // Only text after the last '}' is kept; '|' marks a line break.
                                strLine = items[items.Length - 1].Replace("\\n", "\n").Replace("|", "\n");
                            }
                            var subItem = new SubItem
                                        { Start = lstTiming[0], Stop = lstTiming[1], Sentence = strLine };
                            subtitle.Add(subItem);
                        }
                    }
                }
            }
            subtitle.Sort((t1, t2) => t1.Start.CompareTo(t2.Start));
            return subtitle;
        }

        #endregion

        #region Save methods
        /// <summary>
        /// Writes numbered SubRip blocks; hours come from the DateTime's time of day, so times of
        /// 24 h or more wrap.
        /// </summary>
        public static string SaveSubtitle(Subtitle subtitle)
        {
            var sb = new StringBuilder();
            int i = 1;
            foreach (SubItem subItem in subtitle)
            {
                sb.Append(i).Append("\n");
                sb.Append(subItem.Start.ToString("HH:mm:ss,fff"));
                sb.Append(" --> ");
                sb.Append(subItem.Stop.ToString("HH:mm:ss,fff")).Append("\n");
                sb.Append(subItem.Sentence).Append("\n");
                sb.Append("\n");
                i++;
            }
            return sb.ToString();
        }
        
        /// <summary>
        /// Rescales each time by old/new rate, e.g. 10 s at 25 fps converted to 23.976 fps gives
        /// about 10.43 s, then records the new rate.
        /// </summary>
        public static Subtitle SetFrameRate(double fps, Subtitle sub)
        {
            foreach (SubItem item in sub)
            {
                item.Start = CalculFrameRate(sub.FrameRate, fps, item.Start);
                item.Stop = CalculFrameRate(sub.FrameRate, fps, item.Stop);
            }
            sub.FrameRate = fps;
            
            return sub;
        }

        private static DateTime CalculFrameRate(double originalFps, double toFps, DateTime time)
        {
            double seconds;
            TimeSpan ts = TimeSpan.FromTicks(time.Ticks);
            seconds = ts.TotalSeconds;
            // Seconds times original rate gives the frame count, which is then divided by the
            // target rate.
            double frames = seconds * originalFps;
            seconds = frames / toFps;
            return new DateTime(TimeSpan.FromSeconds(seconds).Ticks);
        }
        #endregion

        #region common methods
        /// <summary>
        /// Detects only by byte order mark, trying UTF-16 BE, UTF-16 LE and UTF-8; files without a
        /// mark, or unreadable ones, fall back to the system ANSI code page.
        /// </summary>
        public Encoding GetFileEncoding(string fileName)
        {
            Encoding encoding = null;
            var fileInfo = new FileInfo(fileName);
            FileStream fs = null;
            try
            {
                fs = fileInfo.OpenRead();
                var encodingTest = new[] { Encoding.BigEndianUnicode, Encoding.Unicode, Encoding.UTF8 };
                // Each test restarts from byte 0; the first preamble that fully matches wins.
                for (int i = 0; (encoding == null) && (i < encodingTest.Length); i++)
                {
                    fs.Position = 0;
                    byte[] preamble = encodingTest[i].GetPreamble();
                    bool encodingFound = true;
                    for (int j = 0; encodingFound && (j < preamble.Length); j++)
                    {
                        encodingFound = preamble[j] == fs.ReadByte();
                    }
                    if (encodingFound)
                    {
                        encoding = encodingTest[i];
                    }
                }
            }
            catch (IOException)
            {
            }
            finally
            {
                if (fs != null)
                    fs.Close();
            }
            if (encoding == null)
            {
                encoding = Encoding.Default;
            }
            return encoding;
        }

        public bool IsTiming(string line)
        {
            bool isLine = false;
            if (!String.IsNullOrEmpty(line))
            {
                // Accepts clock-style times such as 00:01:02,500 or 01:02.50 anywhere in the line,
                // otherwise MicroDVD frame pairs.
                var regEx = new Regex(@"[0-9]{1,2}:[0-9]{2}(:|\.)[0-9]{1,2}(,|\.|:)?([0-9]{2,3})?");
                isLine = regEx.IsMatch(line);
            }
            if (!isLine && !String.IsNullOrEmpty(line))
            {
                var regEx = new Regex(@"{([\d]+)}\s?{([\d]+)}");
                isLine = regEx.IsMatch(line);
            }
            return isLine;
        }
        
        private static List<DateTime> ConvertTiming(string line)
        {
            List<DateTime> lstTiming = null;
            if (!String.IsNullOrEmpty(line))
            {
                var regEx = new Regex(@"[0-9]{1,2}:[0-9]{2}(:|\.)[0-9]{1,2}(,|\.|:)?([0-9]{2,3})?");
                foreach (Match match in regEx.Matches(line))
                {
                    // Matches shorter than eight characters, such as 1:02.50, are ignored, so
                    // short lyric tags are not converted.
                    if (match.Value.Length >= 8)
                    {
                        string[] timeVal = match.Value.Split(':', ',', '.');
                        DateTime time = DateTime.MinValue;
                        // Three fields are read as minutes, seconds and fraction; a two-digit
                        // fraction is hundredths, so .50 becomes 500 ms, three digits are milliseconds.
                        string fraction = timeVal[timeVal.Length - 1];
                        int millisecond = Convert.ToInt32(fraction) * (fraction.Length == 2 ? 10 : 1);
                        if (timeVal.Length == 3)  // mm:ss.fff
                        {
                            time = new DateTime(1, 1, 1, 0, Convert.ToInt32(timeVal[0]), Convert.ToInt32(timeVal[1]), millisecond);
                        }
                        else if (timeVal.Length == 4)  // hh:mm:ss.fff
                        {
                            time = new DateTime(1, 1, 1, Convert.ToInt32(timeVal[0]), Convert.ToInt32(timeVal[1]), Convert.ToInt32(timeVal[2]), millisecond);
                        }
                        if (lstTiming == null)
                        {
                            lstTiming = new List<DateTime>();
                        }
                        lstTiming.Add(time);
                    }
                }
            }
            return lstTiming;
        }

        private static List<DateTime> ConvertTiming(string line, double fps)
        {
            List<DateTime> lstTiming = null;
            if (!String.IsNullOrEmpty(line))
            {
                var regEx = new Regex(@"{([\d]+)}\s?{([\d]+)}");
                foreach (Match match in regEx.Matches(line))
                {
                    int iStart = Convert.ToInt32(match.Groups[1].Value);
                    int iStop = Convert.ToInt32(match.Groups[2].Value);
                    // Frames to milliseconds, truncated: e.g. frame 37 at 25 fps gives 1480 ms.
                    int ms1 = (int)(iStart / fps * 1000D);
                    int ms2 = (int)(iStop / fps * 1000D);
                    TimeSpan ts1 = TimeSpan.FromMilliseconds(ms1);
                    TimeSpan ts2 = TimeSpan.FromMilliseconds(ms2);
                    var timeStart = new DateTime(ts1.Ticks);
                    var timeStop = new DateTime(ts2.Ticks);
                    if (lstTiming == null)
                    {
                        lstTiming = new List<DateTime>();
                    }
                    lstTiming.Add(timeStart);
                    lstTiming.Add(timeStop);
                }
            }
            return lstTiming;
        }

        #endregion

        #region Add Delay

        /// <summary>
        /// Shifts start and stop by the delay in milliseconds; a shift that would go below zero
        /// throws inside the try and leaves that time unchanged.
        /// </summary>
        public static Subtitle SetDelay(int delay, Subtitle subtitle)
        {
            foreach (SubItem item in subtitle)
            {
                double ms;
                TimeSpan ts = TimeSpan.FromTicks(item.Start.Ticks);
                ms = ts.TotalMilliseconds;
                ms += delay;
                try
                {
                    item.Start = new DateTime(TimeSpan.FromMilliseconds(ms).Ticks);
                }
                catch (Exception)
                {
                }
                ts = TimeSpan.FromTicks(item.Stop.Ticks);
                ms = ts.TotalMilliseconds;
                ms += delay;
                try
                {
                    item.Stop = new DateTime(TimeSpan.FromMilliseconds(ms).Ticks);
                }
                catch (Exception)
                {
                }
            }
            return subtitle;
        }

        #endregion
    }
}
