/*
 * Holds a subtitle's cues as a list of SubItem together with its delay, frame rate, language and
 * kind. Duration and Seconds read the Stop time of the last item, so they assume the list is in
 * time order. GetCurrentPosition turns a playback TimeSpan into DateTime ticks and finds the cues
 * that are showing at that moment.
 */
using System;
using System.Collections.Generic;

namespace SubViewer
{
    public class Subtitle : List<SubItem>
    {
        private double _frameRate = 25.0;

        public Subtitle()
        {
            
        }

        public Subtitle(string language)
        {
            Language = language;
        }

        public int Delay { get; set; }

        public double FrameRate
        {
            get { return _frameRate; }
            set { _frameRate = value; }
        }

        public string Language { get; set; }

        public DateTime Duration
        {
            get
            {
                // An empty list gives DateTime.MinValue instead of throwing on this[-1].
                if (Count > 0)
                {
                    SubItem last = this[Count - 1];
                    return last.Stop;
                }
                else
                    return DateTime.MinValue;
            }
        }

        public int Seconds
        {
            get
            {
                if (Count > 0)
                {
                    SubItem last = this[Count - 1];
                    // Adds the hour, minute and second parts of the last Stop time, so a Stop of
                    // 1:02:03.900 gives 3723. Fractions of a second are dropped, and so is any
                    // whole-day part.
                    int h = TimeSpan.FromTicks(last.Stop.Ticks).Hours * 3600;
                    int m = TimeSpan.FromTicks(last.Stop.Ticks).Minutes * 60;
                    int s = TimeSpan.FromTicks(last.Stop.Ticks).Seconds;
                    return h + m + s;
                }
                else
                    return 0;
            }
        }

        public SubEngine.KindOfSubtitle KindOfSubtitle { get; set; }

        public List<SubItem> GetCurrentPosition(TimeSpan position)
        {
            // Stays null when the list is empty. When there are items but none match, FindAll
            // returns an empty list instead.
            List<SubItem> positions = null;
            if (Count > 0)
            {
                DateTime time = new DateTime(position.Ticks);
                // Both ends of each range are inclusive. A cue that stops at the same instant the
                // next one starts matches along with it.
                positions = FindAll(
                    delegate(SubItem t) { return time.CompareTo(t.Start) >= 0 && time.CompareTo(t.Stop) <= 0; });
            }
            return positions;
        }
    }
}
