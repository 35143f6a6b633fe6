using System;
using System.Collections;

namespace GardeLia
{
    /// <summary>
    /// A phrase pack: its name in each interface language and its phrases.
    /// </summary>
    public class PhraseSet
    {
        /// <summary>
        /// The phrases, one DataItem each, in the order of the module file.
        /// </summary>
        public ArrayList data = new ArrayList();
        private String[] names;

        /// <summary>
        /// names holds the pack's name per interface (0 English, 1 French).
        /// </summary>
        public PhraseSet(String[] names)
        {
            this.names = names;
        }

        public String GetName(int iface)
        {
            return names[iface];
        }
    }
}
