using System;
using System.Windows.Forms;

namespace GardeLia
{
    /// <summary>
    /// Entry point of the phrasebook.
    /// </summary>
    public class Program
    {
        static void Main()
        {
            Application.Run(new MenuForm());
        }
    }
}
