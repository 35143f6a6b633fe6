using System;
using System.Collections;
using System.IO;
using System.Text;

namespace GardeLia
{
    /// <summary>
    /// Keeps the saved interface language and the phrase modules installed in DIR.
    /// </summary>
    public class UpdateManager
    {
        private const String DIR = "\\Storage\\Program Files\\GardeLia\\";
        private const int PAIRNUM = 5;

        /// <summary>
        /// One entry per pair position, read at FORLANG - 1: null where no module of the current
        /// interface is installed for that pair, else an ArrayList of PhraseSet.
        /// </summary>
        public ArrayList phSetsArr;

        /// <summary>
        /// Creates DIR when it is missing.
        /// </summary>
        public UpdateManager()
        {
            Directory.CreateDirectory(DIR);
        }

        /// <summary>
        /// Returns the interface saved by SaveIface, or 100 when none was saved.
        /// </summary>
        public int LoadIface()
        {
            if (!File.Exists(DIR + "iface.txt"))
            {
                return 100;
            }
            return Int32.Parse(File.ReadAllText(DIR + "iface.txt").Trim());
        }

        public void SaveIface(int iface)
        {
            File.WriteAllText(DIR + "iface.txt", iface.ToString());
        }

        /// <summary>
        /// Rebuilds phSetsArr from the module files DIR/*.mod of interface iface. A module is
        /// UTF-8 text, fields split by '|': the interface and the pair position (1..5), then the
        /// pack's English and French names, then one line per phrase: phrase, translation, sound
        /// file.
        /// </summary>
        public void CheckNewModules(int iface)
        {
            phSetsArr = new ArrayList(new Object[PAIRNUM]);

            foreach (String file in Directory.GetFiles(DIR, "*.mod"))
            {
                String[] lines = File.ReadAllLines(file, Encoding.UTF8);
                String[] head = lines[0].Split('|');

                if (Int32.Parse(head[0]) != iface)
                {
                    continue;
                }

                PhraseSet set = new PhraseSet(lines[1].Split('|'));
                for (int i = 2; i < lines.Length; i++)
                {
                    String[] fields = lines[i].Split('|');
                    set.data.Add(new DataItem(fields[0], fields[1], fields[2]));
                }

                int pair = Int32.Parse(head[1]) - 1;
                if (phSetsArr[pair] == null)
                {
                    phSetsArr[pair] = new ArrayList();
                }
                ((ArrayList)phSetsArr[pair]).Add(set);
            }
        }
    }
}
