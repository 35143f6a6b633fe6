using System;

namespace GardeLia
{
    /// <summary>
    /// One phrase of a pack: the phrase, its translation and the name of its sound file in DIR.
    /// </summary>
    public class DataItem
    {
        public String src;
        public String dst;
        public String snd;

        public DataItem(String src, String dst, String snd)
        {
            this.src = src;
            this.dst = dst;
            this.snd = snd;
        }
    }
}
