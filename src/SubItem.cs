using System;

namespace SubViewer
{
    /// <summary>
    /// One line of a subtitle: shown from Start to Stop; VobSub lines keep the position of their
    /// bitmap instead of a sentence.
    /// </summary>
    public class SubItem
    {
        public DateTime Start { get; set; }

        public DateTime Stop { get; set; }

        public string Sentence { get; set; }

        public string BitmapPosition { get; set; }
    }
}
