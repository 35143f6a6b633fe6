using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Xunit;

namespace GardeLia
{
    /// <summary>
    /// MenuForm started and keyed as the program does it, with its private fields read by
    /// reflection.
    /// </summary>
    public class TestForm : MenuForm
    {
        public void Start()
        {
            OnLoad(EventArgs.Empty);
        }

        public void Press(params Keys[] keys)
        {
            foreach (Keys key in keys)
            {
                OnKeyDown(new KeyEventArgs(key));
            }
        }

        public void Press(Keys key, int times)
        {
            for (int i = 0; i < times; i++)
            {
                OnKeyDown(new KeyEventArgs(key));
            }
        }

        public T Get<T>(String name)
        {
            return (T)typeof(MenuForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(this);
        }

        public String State
        {
            get { return Get<Object>("state").ToString(); }
        }

        /// <summary>
        /// The phrase list's scroll offset and cursor row: woff, curpos.
        /// </summary>
        public int[] Row
        {
            get { return new int[] { Get<int>("woff"), Get<int>("curpos") }; }
        }

        /// <summary>
        /// The file name of the last sound stream, which the sound stand-in keeps as its handle.
        /// </summary>
        public String Sound
        {
            get { return Marshal.PtrToStringAnsi(Get<IntPtr>("stream")); }
        }

        public String[] SplitString(String word, Graphics g, Font font)
        {
            MethodInfo split = typeof(MenuForm).GetMethod("SplitString", BindingFlags.NonPublic | BindingFlags.Instance);
            return (String[])split.Invoke(this, new Object[] { word, g, font });
        }
    }

    /// <summary>
    /// Tests share the program's folder DIR: each moves it aside first and puts it back after.
    /// </summary>
    public abstract class MenuFormTest : IDisposable
    {
        protected const String DIR = "\\Storage\\Program Files\\GardeLia\\";
        private const String SAVED = "\\Storage\\Program Files\\GardeLia.saved";
        private bool existed = Directory.Exists(DIR);

        protected MenuFormTest()
        {
            if (existed)
            {
                Directory.Move(DIR, SAVED);
            }
        }

        public void Dispose()
        {
            if (Directory.Exists(DIR))
            {
                Directory.Delete(DIR, true);
            }
            if (existed)
            {
                Directory.Move(SAVED, DIR);
            }
        }

        /// <summary>
        /// Starts the form with iface saved, or with nothing saved for 100.
        /// </summary>
        protected TestForm Start(int iface)
        {
            Directory.CreateDirectory(DIR);
            if (iface != 100)
            {
                File.WriteAllText(DIR + "iface.txt", iface.ToString());
            }
            TestForm form = new TestForm();
            form.Start();
            return form;
        }

        protected void WriteModule(String file, String text)
        {
            Directory.CreateDirectory(DIR);
            File.WriteAllText(DIR + file, text);
        }
    }
}
