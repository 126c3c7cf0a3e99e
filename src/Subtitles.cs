using System;
using System.Collections.Generic;

namespace SubViewer
{
    public class Subtitles : List<Subtitle>
    {
        /// <summary>
        /// Returns the first subtitle whose language matches ignoring case, or null; a subtitle
        /// with a null language throws here.
        /// </summary>
        public Subtitle this[string language]
        {
            get
            {
                foreach (Subtitle subtitle in this)
                {
                    if (subtitle.Language.Equals(language, StringComparison.InvariantCultureIgnoreCase))
                    {
                        return subtitle;
                    }
                }
                return null;
            }
        }
    }
}
