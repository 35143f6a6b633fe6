/*
 * Runs a phrasebook screen by screen. A state value decides what Repaint draws and how
 * MenuForm_KeyDown handles each key. The user picks an interface language, then a target language,
 * then a phrase pack, then moves through a word list and plays the sound file of the chosen phrase
 * through the FMOD functions imported from fmodce.dll. Packs come from an UpdateManager for each
 * target language. A language with no packs uses a built-in table of sixteen phrases and their
 * sound files, marked in the pack list by the trytext label. Most screens are built in a 176×220
 * offscreen bitmap through gr and then copied to the form, and the shared cursor and scroll fields
 * are moved only by the Incr/Decr helpers and the key handler.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Collections;
using System.Threading;
using System.Reflection;

namespace GardeLia
{
    /// <summary>
    /// Summary description for MenuForm.
    /// </summary>
    public class MenuForm : System.Windows.Forms.Form
    {

        #region UI
        /// <summary>
        /// Screen the form is on. MenuForm_KeyDown branches on it for every key, and Repaint picks
        /// what to draw from it. The translate, play and playall states all draw the single-phrase
        /// screen.
        /// </summary>
        private enum States
        {
            lang,
            main,
            exiting,
            playing,
            words,
            options,
            help,
            translate,
            play,
            playall,
            packs,
            interlang,
            upgrade,
            adult,
            about
        };

        /// <summary>
        /// Folder put in front of every sound file name in PlayCurWord. The leading backslash makes
        /// it an absolute device path.
        /// </summary>
        private const String DIR = "\\Storage\\Program Files\\GardeLia\\";
        /// <summary>
        /// Number of rows in the built-in words and files tables. It limits scrolling and sets
        /// where wrap-around lands when no phrase set is in use.
        /// </summary>
        private int WORDNUM = 16;
        /// <summary>
        /// Rows visible at once on every list screen. A list item's index is the scroll offset plus
        /// the cursor row, so woff 7 and curpos 8 select item 15.
        /// </summary>
        private int SCREENWORDS = 9;
        /// <summary>
        /// Language columns in words and files and the length of each langs row and of flags.
        /// FORLANG runs from 1 to LANGNUM - 1 because position 0 of each interface's row is the
        /// interface's own language.
        /// </summary>
        private int LANGNUM = 6;
        /// <summary>
        /// Number of interface languages. curiface runs from 0 to IFACENUM - 1 and picks the row of
        /// every per-interface table and the element of every bitmap pair.
        /// </summary>
        private int IFACENUM = 2;

        /// <summary>
        /// Set to 1 while MenuForm_KeyDown handles a key and back to 0 at its end. A key that
        /// arrives while it is 1 is dropped.
        /// </summary>
        private int working;
        private long ticks;
        /// <summary>
        /// Handle of the stream PlayCurWord opened last. It is closed before each new open and
        /// again when the form closes.
        /// </summary>
        private IntPtr stream;
        /// <summary>
        /// Interface names on the interlang screen, in curiface order.
        /// </summary>
        private String[] ifaces = {"ENGLISH", "FRANÇAIS" };
        /// <summary>
        /// Language names for each interface, written in that interface's language. Column 0 is the
        /// interface language, and columns 1 to 5 are the targets that DrawLangs lists as "column 0
        /// - column i".
        /// </summary>
        private String[,] langs = { {"English", "French", "German", "Spanish", "Italian", "Dutch"},
									{"Français", "Anglais", "Allemand", "Espagnol", "Italien", "Néerlandais"}};
        /// <summary>
        /// About-screen lines for each interface. Repaint draws only columns 0, 1, 3, 4, 6, 7 and
        /// 10.
        /// </summary>
        private String[,] abouttext = { { "Published by", "www.publisher.example", "", "in association with", "www.partner-books.example", "", "Developed by", "www.developer.example", "","", "© 2004"},
									      {"Éditeur", "www.publisher.example", "", "en association avec", "www.partner-books.example", "", "Développeur", "www.developer.example", "", "", "© 2004"}};
        /// <summary>
        /// Maps an interface and a list position to a column of words, files and flags. Position 0
        /// is the interface's own language, and positions 1 to 5 follow langs. With the French
        /// interface, position 0 gives column 1 (French) and position 1 gives column 0 (English),
        /// so "Français - Anglais" shows and plays the English column.
        /// </summary>
        private int[,] indexes = { { 0, 1, 2, 3, 4, 5 }, { 1, 0, 2, 3, 4, 5 } };
		/// <summary>
		/// Page that Browse opens, one per interface.
		/// </summary>
		private String[] urls = {"http://store.example/j2me/phrasebook?lang=en", "http://store.example/j2me/phrasebook?lang=fr"};

        /// <summary>
        /// Built-in phrases, one row per phrase. The columns are English, French, German, Spanish,
        /// Italian and Dutch, the same order as files and flags. Code reaches them through indexes
        /// rather than through curiface or FORLANG directly.
        /// </summary>
        private String[,] words = {
				{"Thank you", "Merci", "Danke", "Gracias", "Grazie", "Dank je", ""},
			    {"Please", "S'il vous plaît", "Bitte", "Por favor", "Per favore", "Alsjeblieft", ""},
			    {"Good afternoon", "Bonjour", "Guten Tag", "Buenas tardes", "Buongiorno / Buona sera", "Goedemiddag", ""},
			    {"I don't understand", "Je ne comprends pas", "Ich verstehe nicht", "No entiendo", "Non capisco", "Ik begrijp het niet", ""},
			    {"Do you speak ...", "Parlez-vous ...", "Sprechen Sie ...", "Habla usted...", "Parla ...", "Spreek je ...", ""},
			    {"English", "anglais", "Englisch", "Inglés", "Inglese", "Engels", ""},
			    {"French", "français", "Französisch", "Francés", "Francese", "Frans", ""},
			    {"German", "allemand", "Deutsch", "Alemán", "Tedesco", "Duits", ""},
			    {"Spanish", "espagnol", "Spanisch", "Español", "Spagnolo", "Spaans", ""},
			    {"Italian", "italien", "Italienisches", "Italiano", "Italiano", "Italiaans", ""},
			    {"Nice to meet you!", "Enchanté (de faire votre connaissance)", "Sehr erfreut / Freut mich Sie kennen zu lernen", "Encantado de conocerle", "Piacere / Felice di conoscerla", "Aangenaam kennis te maken", ""},
			    {"How are you?", "Comment allez-vous? Ça va?", "Wie geht's?", "¿Cómo estás? ¿Qué tal?", "Come stai? / Come sta?", "Hoe gaat het met je? Hoe gaat het met u? Hoe maakt u het?", ""},
			    {"Where is the bathroom? Where is the toilet?", "Où sont les toilettes?", "Wo ist die Toilette?", "¿Dónde está el cuarto de baño? ¿Dónde están los servicios?", "Dove è il bagno?", "Waar is de wc?", ""},
			    {"What is this?", "Qu'est-ce que c'est?", "Was ist das?", "¿Qué es?", "Che cosa è questo?", "Wat is dit?", ""},
			    {"I'd like to buy ...", "Je voudrais acheter...", "Ich möchte ... kaufen.", "Me gustaría comprar...", "Mi piacerebbe comprare...", "Ik zou graag ... willen kopen", ""},
			    {"Where is the nearest cash point?", "Où est le distributeur de billets le plus proche?", "Wo ist der nächste Geldautomat?", "¿Dónde queda el cajero automático más cercano?", "Dov'è il più vicinio sportello Bancomat?", "Waar is de dichtstbijzijnde geldautomaat?", ""}
			};

		/// <summary>
		/// Sound file for each built-in phrase and language, with the same rows as words and the
		/// same column order. PlayCurWord puts DIR in front of the name.
		/// </summary>
		private String[,] files = {
								   { "en-01.mp5", "fr-01.mp5", "ger-01.mp5", "esp-01.mp5", "it-01.mp5", "du-01.mp5"},
								   { "en-02.mp5", "fr-02.mp5", "ger-02.mp5", "esp-02.mp5", "it-02.mp5", "du-02.mp5"}, 
								   { "en-03.mp5", "fr-03.mp5", "ger-03.mp5", "esp-03.mp5", "it-03.mp5", "du-03.mp5"}, 
								   { "en-04.mp5", "fr-04.mp5", "ger-04.mp5", "esp-04.mp5", "it-04.mp5", "du-04.mp5"}, 
								   { "en-05.mp5", "fr-05.mp5", "ger-05.mp5", "esp-05.mp5", "it-05.mp5", "du-05.mp5"}, 
								   { "en-06.mp5", "fr-06.mp5", "ger-06.mp5", "esp-06.mp5", "it-06.mp5", "du-06.mp5"}, 
								   { "en-07.mp5", "fr-07.mp5", "ger-07.mp5", "esp-07.mp5", "it-07.mp5", "du-07.mp5"},
								   { "en-08.mp5", "fr-08.mp5", "ger-08.mp5", "esp-08.mp5", "it-08.mp5", "du-08.mp5"},
								   { "en-09.mp5", "fr-09.mp5", "ger-09.mp5", "esp-09.mp5", "it-09.mp5", "du-09.mp5"},
								   { "en-10.mp5", "fr-10.mp5", "ger-10.mp5", "esp-10.mp5", "it-10.mp5", "du-10.mp5"},
								   { "en-11.mp5", "fr-11.mp5", "ger-11.mp5", "esp-11.mp5", "it-11.mp5", "du-11.mp5"}, 
								   { "en-12.mp5", "fr-12.mp5", "ger-12.mp5", "esp-12.mp5", "it-12.mp5", "du-12.mp5"}, 
								   { "en-13.mp5", "fr-13.mp5", "ger-13.mp5", "esp-13.mp5", "it-13.mp5", "du-13.mp5"}, 
								   { "en-14.mp5", "fr-14.mp5", "ger-14.mp5", "esp-14.mp5", "it-14.mp5", "du-14.mp5"}, 
								   { "en-15.mp5", "fr-15.mp5", "ger-15.mp5", "esp-15.mp5", "it-15.mp5", "du-15.mp5"},
								   { "en-16.mp5", "fr-16.mp5", "ger-16.mp5", "esp-16.mp5", "it-16.mp5", "du-16.mp5"} };

		/// <summary>
		/// Labels for each interface. Entries 0 to 5 are the options menu, in the order
		/// ProcessOptions handles them. Entry 6 is the purchase label that InitPacks appends as the
		/// last pack.
		/// </summary>
		private String[,] options = {
								   { "Translate", "Play", "Languages", "Help", "About", "Exit", "Buy"},
								   { "Traduire", "Écouter", "Les Langues", "Aide", "À Propos De", "Quitter", "Acheter" } 
								 };

        /// <summary>
        /// Pack name that stands for the built-in word table. Each method that must choose between
        /// the built-in tables and curpSet compares packs[curpack] with this string.
        /// </summary>
        private String[,] trytext = {
				   { "Try" },
				   { "Essayez" }
			     };

        /// <summary>
        /// Its size matches the 176×220 coordinates the draw methods use, such as the bottom bar
        /// placed at y 200.
        /// </summary>
        Bitmap b = new Bitmap(176, 220); //image in mem - double buffering

        /// <summary>
        /// Graphics on b, created once in the constructor. The Draw methods build their screen
        /// through it, and their g parameter receives the finished copy.
        /// </summary>
        Graphics gr;
        /// <summary>
        /// Phrase set whose rows are listed and played. DrawWords finds it by name from
        /// packs[curpack]. DrawLangs sets it back to null so the next DrawWords looks it up again.
        /// </summary>
        PhraseSet curpSet = null;
        /// <summary>
        /// Names on the packs screen, rebuilt by InitPacks: sorted pack names, or the trytext label
        /// alone, followed by the purchase label as the last item.
        /// </summary>
        ArrayList packs;
        ArrayList sclist;

        /// <summary>
        /// Gives the saved interface choice and phSetsArr. For each target language, at index
        /// FORLANG - 1, phSetsArr holds an ArrayList of PhraseSet, or null when that language has
        /// none.
        /// </summary>
        UpdateManager udm;

        /// <summary>
        /// Cursor row on the word list, from 0 to SCREENWORDS - 1. woff is the scroll offset, and
        /// woff + curpos is the selected row of the built-in table or of curpSet.data.
        /// </summary>
        int curpos = 0;
        int woff = 0;
        /// <summary>
        /// Scroll offset of the packs screen. Together with curppos it gives curpack = curppos +
        /// wpoff once the language has phrase sets.
        /// </summary>
        int wpoff = 0;
        int curppos = 0;
        /// <summary>
        /// Options menu cursor, from 0 to 5. It is also the case that ProcessOptions runs.
        /// </summary>
        int optcur = 0;
        /// <summary>
        /// Index into packs of the chosen pack.
        /// </summary>
        int curpack;
        /// <summary>
        /// Interface language, 0 or 1. It selects every text row and every bitmap pair.
        /// </summary>
        int curiface;
        /// <summary>
        /// Channel count that PlayCurWord reads before it starts a sound. MenuForm_KeyDown ignores
        /// keys while the current count equals cp + 1.
        /// </summary>
        int cp;

        /// <summary>
        /// Screen images, one per interface, loaded in the constructor.
        /// </summary>
        Image[] menuim = new Image[2];
        Bitmap empbtmbmp = null;
        Bitmap[] optmbmp = new Bitmap[2];
        Bitmap[] optcurbmp = new Bitmap[2];
        Bitmap[] menucurbmp = new Bitmap[2];
        Bitmap[] exbmp = new Bitmap[2];
        Bitmap[] helpbmp = new Bitmap[2];
        Bitmap[] menubarbmp = new Bitmap[2];
        Bitmap[] wrdscrbmp = new Bitmap[2];
        Bitmap[] lngscrbmp = new Bitmap[2];
        Bitmap[] upgbmp = new Bitmap[2];
        Bitmap[] adbmp = new Bitmap[2];


        /// <summary>
        /// Target language position, from 1 to LANGNUM - 1. Through indexes it gives a column of
        /// words, files and flags. Minus one, it is an index into phSetsArr and the row of the
        /// language cursor.
        /// </summary>
        private int FORLANG = 1;
        /// <summary>
        /// Set to 1 by F1 on the word list so that Repaint draws the list under the options menu
        /// once. Repaint then clears it.
        /// </summary>
        private int initial;
        private States state;
        /// <summary>
        /// Flag images in the column order of words, picked through indexes.
        /// </summary>
        private Bitmap[] flags = new Bitmap[6];
        /// <summary>
        /// Integer error codes of the sound library, numbered from 0 in the order listed. An int
        /// error code can be cast straight to a member.
        /// </summary>
        private enum FMOD_ERRORS
        {
            FMOD_ERR_NONE,					/* No errors */
            FMOD_ERR_BUSY,					/* Cannot call this command after FSOUND_Init.  Call FSOUND_Close first. */
            FMOD_ERR_UNINITIALIZED, 		/* This command failed because FSOUND_Init was not called */
            FMOD_ERR_INIT,					/* Error initializing output device. */
            FMOD_ERR_ALLOCATED,				/* The output device is already in use and cannot be reused. */
            FMOD_ERR_PLAY,					/* Playing the sound failed. */
            FMOD_ERR_OUTPUT_FORMAT,			/* Soundcard does not support the features needed for this soundsystem (16bit stereo output) */
            FMOD_ERR_COOPERATIVELEVEL,		/* Error setting cooperative level for hardware. */
            FMOD_ERR_CREATEBUFFER,			/* Error creating hardware sound buffer. */
            FMOD_ERR_FILE_NOTFOUND,			/* File not found */
            FMOD_ERR_FILE_FORMAT,			/* Unknown file format */
            FMOD_ERR_FILE_BAD,				/* Error loading file */
            FMOD_ERR_MEMORY,				/* Not enough memory  */
            FMOD_ERR_VERSION,				/* The version number of this file format is not supported */
            FMOD_ERR_INVALID_PARAM,			/* An invalid parameter was passed to this function */
            FMOD_ERR_NO_EAX,				/* Tried to use an EAX command on a non EAX enabled channel or output. */
            FMOD_ERR_CHANNEL_ALLOC,			/* Failed to allocate a new channel */
            FMOD_ERR_RECORD,				/* Recording is not supported on this machine */
            FMOD_ERR_MEDIAPLAYER,			/* Windows Media Player not installed so cannot play wma or use internet streaming. */
            FMOD_ERR_CDDEVICE				/* An error occured trying to open the specified CD device */
        };

        /// <summary>
        /// Process launch from coredll. Browse passes a 128-byte zeroed array in place of the
        /// startup info and gets the new handles back in ProcessInfo.
        /// </summary>
        [DllImport("coredll.Dll"), PreserveSig]
        private static extern int CreateProcess(String strImageName, String strCmdLine,
                            IntPtr pProcessAttributes, IntPtr pThreadAttributes, int bInheritsHandle,
                            int dwCreationFlags, IntPtr pEnvironment, IntPtr pCurrentDir,
                            byte[] bArray, ref ProcessInfo oProc);
        /// <summary>
        /// Releases the process and thread handles that Browse receives.
        /// </summary>
        [DllImport("coredll.Dll")]
        private static extern int CloseHandle(IntPtr hObject);


        [DllImport("drawtext.dll")]
        public static extern int fnDrawtext(int n, byte[] name);

        [DllImport("fmodce.dll")]
        public static extern IntPtr FSOUND_Sample_Load(int index, byte[] name_or_data, uint inputmode, int offset, int length);
        [DllImport("fmodce.dll")]
        public static extern int FSOUND_PlaySound(int channel, IntPtr sptr);
        /// <summary>
        /// Number of channels playing now. PlayCurWord and MenuForm_KeyDown compare it with cp.
        /// </summary>
        [DllImport("fmodce.dll")]
        public static extern int FSOUND_GetChannelsPlaying();

        [DllImport("fmodce.dll")]
        public static extern int FSOUND_GetError();
        [DllImport("fmodce.dll")]
        public static extern bool FSOUND_Init(int mixrate, int maxsoftwarechannels, uint flags);
        /// <summary>
        /// Shuts the sound library down. It is called only from MenuForm_Closing.
        /// </summary>
        [DllImport("fmodce.dll")]
        public static extern void FSOUND_Close();

        /// <summary>
        /// Opens a stream from a NUL-terminated byte file name. PlayCurWord passes mode 0, offset 0
        /// and length 0.
        /// </summary>
        [DllImport("fmodce.dll")]
        public static extern IntPtr FSOUND_Stream_Open(byte[] name_or_data, uint mode, int offset, int length);
        [DllImport("fmodce.dll")]
        public static extern char FSOUND_Stream_Close(IntPtr stream);
        /// <summary>
        /// Channel -1 lets the library choose a free channel.
        /// </summary>
        [DllImport("fmodce.dll")]
        public static extern int FSOUND_Stream_Play(int channel, IntPtr stream);


        /// <summary>
        /// Loads every image from resources embedded under the GardeLia prefix, then binds gr to
        /// the offscreen bitmap. Element 0 of each pair is the English-interface image and element
        /// 1 the French one. The menu, menu cursor and list cursor use the same file for both
        /// elements.
        /// </summary>
        public MenuForm()
        {
            flags[0] = new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream("GardeLia.en_flag.png"));
            flags[1] = new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream("GardeLia.fr_flag.png"));
            flags[2] = new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream("GardeLia.ger_flag.png"));
            flags[3] = new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream("GardeLia.esp_flag.png"));
            flags[4] = new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream("GardeLia.it_flag.png"));
            flags[5] = new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream("GardeLia.du_flag.png"));

            empbtmbmp = new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream("GardeLia.empty_bottom.png"));

            menuim[0] = new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream("GardeLia.main_screen.png"));
            optmbmp[0] = new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream("GardeLia.menu.png"));
            optcurbmp[0] = new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream("GardeLia.menu_cursor.png"));
            menucurbmp[0] = new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream("GardeLia.cursor.png"));
            exbmp[0] = new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream("GardeLia.exit_screen.png"));
            helpbmp[0] = new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream("GardeLia.help_screen.png"));
            menubarbmp[0] = new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream("GardeLia.menu_bar.png"));
            wrdscrbmp[0] = new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream("GardeLia.word_screen.png"));
            lngscrbmp[0] = new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream("GardeLia.lang_screen.png"));
            upgbmp[0] = new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream("GardeLia.upg_screen.png"));
            adbmp[0] = new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream("GardeLia.adult_screen.png"));

            menuim[1] = new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream("GardeLia.main_screen_fr.png"));
            optmbmp[1] = new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream("GardeLia.menu.png"));
            optcurbmp[1] = new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream("GardeLia.menu_cursor.png"));
            menucurbmp[1] = new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream("GardeLia.cursor.png"));
            exbmp[1] = new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream("GardeLia.exit_screen_fr.png"));
            helpbmp[1] = new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream("GardeLia.help_screen_fr.png"));
            menubarbmp[1] = new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream("GardeLia.menu_bar_fr.png"));
            wrdscrbmp[1] = new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream("GardeLia.word_screen_fr.png"));
            lngscrbmp[1] = new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream("GardeLia.lang_screen_fr.png"));
            upgbmp[1] = new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream("GardeLia.upg_screen_fr.png"));
            adbmp[1] = new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream("GardeLia.adult_screen_fr.png"));

            gr = Graphics.FromImage(b);

            ticks = Environment.TickCount;
            // A zero handle. The first FSOUND_Stream_Close, in PlayCurWord or on closing, receives it.
            stream = new System.IntPtr();

            InitializeComponent();
        }

        #endregion UI

        #region UI events

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        /// <summary>
        /// Sets the window size and title, maximises the window and wires the four handlers that
        /// drive the form.
        /// </summary>
        private void InitializeComponent()
        {
            this.ClientSize = new System.Drawing.Size(178, 191);
            this.Text = "Peldaro";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.MenuForm_KeyDown);
            this.Closing += new System.ComponentModel.CancelEventHandler(this.MenuForm_Closing);
            this.Load += new System.EventHandler(this.MenuForm_Load);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.MenuForm_Paint);

        }

        /// <summary>
        /// Runs the options item under optcur. Translate and Play both open the single-phrase
        /// screen; Play also sounds the phrase. Languages returns to language choice and resets
        /// curpack. Exit closes the form. Entry 6 is never reached here because the Down key stops
        /// optcur at 5.
        /// </summary>
        private void ProcessOptions()
        {
            switch (optcur)
            {
                case 0:
                    state = States.play;
                    Repaint();
                    break;
                case 1:
                    state = States.play;
                    Repaint();
                    PlayCurWord();
                    break;
                case 2:
                    state = States.lang;
                    curpack = 0;
                    Repaint();
                    break;
                case 3:
                    state = States.help;
                    Repaint();
                    break;
                case 4:
                    state = States.about;
                    Repaint();
                    break;
                case 5:
                    this.Close();
                    break;
            }
        }

        /// <summary>
        /// Rebuilds packs for the current target language and puts the pack cursor at the top.
        /// Names come from each PhraseSet, in the current interface. A language with no sets gets
        /// the trytext label alone. The list is sorted with CMySort before the purchase label is
        /// appended, so that label is always last. For example, with three sets the label sits at
        /// index 3, which MenuForm_KeyDown reads as the purchase choice.
        /// </summary>
        private void InitPacks()
        {
            curppos = 0;
            wpoff = 0;
            packs = new ArrayList();

            if (udm.phSetsArr[FORLANG - 1] != null)
            {
                for (int i = 0; i < ((ArrayList)udm.phSetsArr[FORLANG - 1]).Count; i++)
                {
                    packs.Add(((PhraseSet)((ArrayList)udm.phSetsArr[FORLANG - 1])[i]).GetName(curiface));
                }
            }
            else
            {
                packs.Add(trytext[curiface, 0]);
            }

            // The sort covers only the pack names; the purchase label is added afterwards so the
            // sort never moves it.
            packs.Sort(0, packs.Count, new CMySort(curiface));
            packs.Add(options[curiface, 6]);
        }

        /// <summary>
        /// Moves the word selection one row down. The cursor first descends to the last visible
        /// row, then the list scrolls. Returns false at the last row, so callers can stop or wrap.
        /// For the built-in table the last row is 15: curpos 8 with woff 7.
        /// </summary>
        private bool IncrCurWord()
        {
            // Compares the packs entry with the trytext string itself to tell the built-in table
            // from a phrase set.
            if (packs[curpack] == trytext[curiface, 0])
            {
                if (curpos < SCREENWORDS - 1)
                {
                    curpos++;
                }
                else if (woff + curpos < WORDNUM - 1)
                {
                    woff++;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                // A set with fewer rows than a screen also stops the cursor at its own last row.
                // For example, 5 phrases stop curpos at 4 and never scroll.
                if (curpos < SCREENWORDS - 1 && curpos < curpSet.data.Count - 1)
                {
                    curpos++;
                }
                else if (woff + curpos < curpSet.data.Count - 1)
                {
                    woff++;
                }
                else
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Moves up one row: the cursor first, then the scroll offset. Returns false at the top,
        /// where curpos and woff are both 0. The same steps serve both word sources because each
        /// starts at row 0.
        /// </summary>
        private bool DecrCurWord()
        {
            if (curpos > 0)
            {
                curpos--;
            }
            else if (woff > 0)
            {
                woff--;
            }
            else
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Moves the target language down the list and stops at position 5. False means nothing
        /// changed, so the caller skips the repaint.
        /// </summary>
        private bool IncrCurLang()
        {
            if (FORLANG < LANGNUM - 1)
            {
                FORLANG++;
            }
            else
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Stops at position 1. Position 0 is the interface's own language and is never a target.
        /// </summary>
        private bool DecrCurLang()
        {
            if (FORLANG > 1)
            {
                FORLANG--;
            }
            else
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Moves the pack cursor down. With no sets for the language, packs holds only the trytext
        /// label and the purchase label, so only curppos moves, from 0 to 1, while curpack keeps
        /// its value from entry; MenuForm_KeyDown reads curppos in that case. Otherwise the cursor
        /// and wpoff move like the word list, and curpack follows them.
        /// </summary>
        private bool IncrCurPack()
        {
            if (udm.phSetsArr[FORLANG - 1] == null)
            {
                if (curppos < 1)
                {
                    curppos++;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                // Cursor limit: the number of visible rows, which is smaller when the pack list is
                // shorter than a screen.
                int n = ((SCREENWORDS > packs.Count) ? packs.Count : SCREENWORDS);

                if (curppos < n - 1)
                {
                    curppos++;
                }
                else if (wpoff + curppos < packs.Count - 1)
                {
                    wpoff++;
                }
                else
                {
                    return false;
                }
                // Keeps curpack in step with the highlighted row. Example: wpoff 2 and curppos 8
                // give curpack 10.
                curpack = curppos + wpoff;
                return true;
            }
            return true;
        }

        /// <summary>
        /// Reverse of IncrCurPack. With no sets, only curppos moves, from 1 to 0. Otherwise the
        /// cursor moves first, then the scroll offset, and curpack is computed again.
        /// </summary>
        private bool DecrCurPack()
        {
            if (udm.phSetsArr[FORLANG - 1] == null)
            {
                if (curppos >= 1)
                {
                    curppos--;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                if (curppos > 0)
                {
                    curppos--;
                }
                else if (wpoff > 0)
                {
                    wpoff--;
                }
                else
                {
                    return false;
                }
                curpack = curppos + wpoff;
                return true;
            }
            return true;
        }

        /// <summary>
        /// Moves the interface cursor towards IFACENUM - 1. Because curiface itself changes, the
        /// interlang screen redraws at once with the highlighted interface's images.
        /// </summary>
        private bool IncrCurIface()
        {
            if (curiface < IFACENUM - 1)
            {
                curiface++;
            }
            else
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Moves the interface cursor towards 0, with the same immediate redraw in that interface's
        /// images.
        /// </summary>
        private bool DecrCurIface()
        {
            if (curiface > 0)
            {
                curiface--;
            }
            else
            {
                return false;
            }
            return true;
        }


        /// <summary>
        /// Starts the browser at the page for the current interface, releases the two handles it
        /// returns and closes the form whatever the result. Returns the value of CreateProcess,
        /// which is nonzero when the launch succeeded.
        /// </summary>
        public int Browse()
        {
            ProcessInfo pInfo = new ProcessInfo();
            int bRet = 0;
            byte[] bArray = new byte[128];
            bRet = CreateProcess("\\Windows\\iexplore.exe", //application name.
                                  urls[curiface],             //command line arguments.
                                  IntPtr.Zero,          //process attributes.
                                  IntPtr.Zero,          //thread attributes.
                                  0,                    //inherit handles? 0=no 1=yes.
                                  0,                    //create flags.
                                  IntPtr.Zero,          //environment block.
                                  IntPtr.Zero,          //current directory.
                                  bArray,       //starup info.
                                  ref pInfo);             //process info.
            CloseHandle(pInfo.hProcess);
            CloseHandle(pInfo.hThread);
            this.Close();
            return bRet;
        }

        /// <summary>
        /// Main key handler. Enter or 5 selects, F1 is the left soft key, F2 goes back, Up/2 and
        /// Down/8 move, 1 and 7 page up and down, and 3 and 9 jump to the first and last row. Each
        /// key first passes two guards, then the handler branches on state. Most branches change
        /// the state or cursor fields and then call Repaint.
        /// </summary>
        private void MenuForm_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {

            // While the sound PlayCurWord started is still playing, the channel count is one above
            // its snapshot cp, and the key is ignored.
            if (FSOUND_GetChannelsPlaying() == (cp + 1)) return;

            // Once a key gets past the test, cp becomes -3, so the test compares with -2. No
            // channel count equals -2, so keys pass until the next PlayCurWord sets cp again.
            cp = -3;

            if (working == 1) return;
            working = 1;

            switch (e.KeyCode)
            {
                case Keys.Enter:
                case Keys.D5:
                    {
                        if (state == States.options) //optcur
                        {
                            ProcessOptions();
                        }

                        else if (state == States.upgrade)
                        {
                            // On the purchase screen, selecting opens the interface's page in the
                            // browser and closes the form.
                            Browse();
                        }

                        else if (state == States.interlang)
                        {
                            // Saves the chosen interface, has the update manager check modules for
                            // it, and starts language choice at the first target.
                            udm.SaveIface(curiface);
                            udm.CheckNewModules(curiface);
                            state = States.lang;
                            FORLANG = 1;
                            Repaint();
                        }

                        else if (state == States.lang)
                        {
                            // Opening the packs screen rebuilds the list for the highlighted
                            // language.
                            state = States.packs;
                            InitPacks();
                            curpack = 0;
                            Repaint();
                        }

                        else if (state == States.adult)
                        {
                            // Accepting the warning screen opens the word list at its top.
                            state = States.words;
                            curpos = 0;
                            woff = 0;
                            Repaint();
                        }

                        else if (state == States.packs)
                        {
                            // With sets present, there are three outcomes. The two adult pack
                            // names lead to a warning screen first. An index below the set count
                            // opens that set. An index equal to the set count is the purchase
                            // label. Example: with three sets, curpack 3 opens the purchase
                            // screen.
                            if (udm.phSetsArr[FORLANG - 1] != null)
                            {

                                // The names are matched by exact text, in the mixed-case and the
                                // upper-case form. A pack with any other name goes straight to its
                                // word list.
                                if (((string)packs[curpack] == "Cool Lingo") || ((string)packs[curpack] == "COOL LINGO & SWEAR WORDS"))
                                {
                                    state = States.adult;
                                    Repaint();
                                }
                                else
                                {
                                    if (curpack != ((ArrayList)udm.phSetsArr[FORLANG - 1]).Count)
                                    {
                                        state = States.words;
                                        curpos = 0;
                                        woff = 0;
                                        Repaint();
                                    }
                                    else
                                    {
                                        state = States.upgrade;
                                        Repaint();
                                    }
                                }
                            }
                            else
                            {
                                // No sets: packs holds only the trytext label and the purchase
                                // label, and curppos tells which one is highlighted.
                                if (curppos == 0)
                                {
                                    state = States.words;
                                    curpos = 0;
                                    woff = 0;
                                    Repaint();
                                }
                                else
                                {
                                    state = States.upgrade;
                                    Repaint();
                                }
                            }

                        }
                        else if (state == States.words)
                        {
                            // From the list, selecting shows the chosen phrase without sound. A
                            // second select on that screen plays it.
                            state = States.play;
                            Repaint();
                        }
                        else if (state == States.play)
                        {
                            PlayCurWord();
                        }
                        break;
                    }

                // Left soft key. It mostly matches Enter, but it also confirms the exit prompt,
                // and on the word list it opens the options menu instead of the phrase screen.
                case Keys.F1:
                    {

                        if (state == States.exiting)
                        {
                            this.Close();
                        }
                        else if (state == States.upgrade)
                        {
                            Browse();
                        }
                        else if (state == States.words)
                        {
                            // The menu opens on its first item, and initial makes Repaint draw the
                            // word list under it.
                            optcur = 0;
                            state = States.options;
                            initial = 1;
                            Repaint();
                        }
                        else if (state == States.lang)
                        {
                            state = States.packs;
                            InitPacks();
                            curpack = 0;
                            Repaint();
                        }
                        else if (state == States.interlang)
                        {
                            udm.SaveIface(curiface);
                            udm.CheckNewModules(curiface);
                            state = States.lang;
                            FORLANG = 1;
                            Repaint();
                        }
                        else if (state == States.adult)
                        {
                            state = States.words;
                            curpos = 0;
                            woff = 0;
                            Repaint();
                        }
                        else if (state == States.packs)
                        {
                            if (udm.phSetsArr[FORLANG - 1] != null)
                            {

                                if (((string)packs[curpack] == "Cool Lingo") || ((string)packs[curpack] == "COOL LINGO & SWEAR WORDS"))
                                {
                                    state = States.adult;
                                    Repaint();
                                }
                                else
                                {
                                    if (curpack != ((ArrayList)udm.phSetsArr[FORLANG - 1]).Count)
                                    {
                                        state = States.words;
                                        curpos = 0;
                                        woff = 0;
                                        Repaint();
                                    }
                                    else
                                    {
                                        state = States.upgrade;
                                        Repaint();
                                    }
                                }
                            }
                            else
                            {
                                if (curppos == 0)
                                {
                                    state = States.words;
                                    curpos = 0;
                                    woff = 0;
                                    Repaint();
                                }
                                else
                                {
                                    state = States.upgrade;
                                    Repaint();
                                }
                            }

                        }
                        else if (state == States.options)
                        {
                            ProcessOptions();
                        }
                        else if (state == States.play)
                        {
                            PlayCurWord();
                        }
                        break;
                    }
                // Back key. It steps one screen back along interlang, lang, packs and words; the
                // phrase screen, options, help and about return to words. From lang it shows the
                // exit prompt, and from interlang it closes the form at once.
                case Keys.F2:
                    {
                        if (state == States.exiting)
                        {
                            state = States.lang;
                            Repaint();
                        }
                        else if (state == States.upgrade)
                        {
                            // Returns to the pack list as it was. InitPacks is not run again, so
                            // the cursor stays on the chosen entry.
                            state = States.packs;
                            Repaint();
                        }
                        else if (state == States.adult)
                        {
                            state = States.packs;
                            Repaint();
                        }
                        else if (state == States.packs)
                        {
                            state = States.lang;
                            Repaint();
                        }
                        else if (state == States.lang)
                        {
                            // Leaving the language list asks for confirmation. F1 then closes the
                            // form, and F2 returns to the list.
                            state = States.exiting;
                            Repaint();
                        }
                        else if (state == States.interlang)
                        {
                            this.Close();
                        }
                        else if (state == States.main || state == States.words)
                        {
                            state = States.packs;
                            Repaint();
                        }
                        else if (state == States.options || state == States.translate ||
                                 state == States.play || state == States.playall)
                        {
                            state = States.words;
                            Repaint();
                        }
                        else if (state == States.help || state == States.about)
                        {
                            state = States.words;
                            Repaint();
                        }
                        break;
                    }

                case Keys.Up:
                case Keys.D2:
                    {
                        if (state == States.words) //words
                        {
                            if (DecrCurWord())
                                Repaint();
                        }
                        else if (state == States.lang) //lang
                        {
                            if (DecrCurLang())
                                Repaint();
                        }
                        else if (state == States.packs)
                        {
                            if (DecrCurPack())
                                Repaint();
                        }
                        else if (state == States.interlang)
                        {
                            if (DecrCurIface())
                                Repaint();
                        }
                        else if (state == States.options)
                        {
                            // optcur stops at 0, the first menu item.
                            if (optcur > 0)
                            {
                                optcur--;
                                Repaint();
                            }
                        }
                        else if (state == States.translate || state == States.play)
                        {
                            // On the phrase screen, Up wraps from the first row to the last.
                            // Built-in table: curpos 8, woff 7, row 15. A 12-phrase set: curpos 8,
                            // woff 3, row 11. A 5-phrase set: curpos 4, woff 0.
                            if (!DecrCurWord())
                            {
                                if (packs[curpack] == trytext[curiface, 0])
                                {
                                    curpos = SCREENWORDS - 1;
                                    woff = WORDNUM - SCREENWORDS;
                                }
                                else
                                {
                                    int size = curpSet.data.Count;

                                    if (SCREENWORDS < size)
                                    {
                                        curpos = SCREENWORDS - 1;
                                        woff = size - SCREENWORDS;
                                    }
                                    else
                                    {
                                        curpos = size - 1;
                                        woff = 0;
                                    }
                                }
                            }
                            Repaint();
                        }
                        break;
                    }
                case Keys.Down:
                case Keys.D8:
                    {
                        if (state == States.words) //words
                        {
                            if (IncrCurWord())
                                Repaint();
                        }
                        else if (state == States.lang) //lang
                        {
                            if (IncrCurLang())
                                Repaint();
                        }
                        else if (state == States.packs)
                        {
                            if (IncrCurPack())
                                Repaint();
                        }
                        else if (state == States.interlang)
                        {
                            if (IncrCurIface())
                                Repaint();
                        }
                        else if (state == States.options)
                        {
                            // Stops at 5, the Exit item. The purchase label at entry 6 is not part
                            // of this menu.
                            if (optcur < 5)
                            {
                                optcur++;
                                Repaint();
                            }
                        }
                        else if (state == States.translate || state == States.play)
                        {
                            // On the phrase screen, Down past the last row wraps to row 0. On the
                            // list screen the move simply stops.
                            if (!IncrCurWord())
                            {
                                curpos = 0;
                                woff = 0;
                            }
                            Repaint();
                        }
                        break;
                    }
                // Page up by SCREENWORDS rows, on the list or the phrase screen. When the offset
                // is too small, woff goes to 0 and the cursor takes the rest, held at 0. Example:
                // woff 4 and curpos 6 (row 10) give off -5, so woff becomes 0 and curpos 1, which
                // is row 1. The built-in branch and the set branch take the same steps.
                case Keys.D1:
                    {

                        if (state == States.play || state == States.words)
                        {
                            if (packs[curpack] == trytext[curiface, 0])
                            {
                                if (curpos != 0 || woff != 0)
                                {
                                    int off = woff - SCREENWORDS;

                                    if (off < 0)
                                    {
                                        woff = 0;
                                        curpos += off;
                                        if (curpos < 0)
                                        {
                                            curpos = 0;
                                        }
                                    }
                                    else
                                    {
                                        woff -= SCREENWORDS;
                                    }
                                    Repaint();
                                }
                            }
                            else
                            {
                                if (curpos != 0 || woff != 0)
                                {
                                    int off = woff - SCREENWORDS;

                                    if (off < 0)
                                    {
                                        woff = 0;
                                        curpos += off;
                                        if (curpos < 0)
                                        {
                                            curpos = 0;
                                        }
                                    }
                                    else
                                    {
                                        woff -= SCREENWORDS;
                                    }
                                    Repaint();
                                }
                            }
                        }
                        break;
                    }

                // Page down by SCREENWORDS rows, on the list or the phrase screen.
                case Keys.D7:

                    {
                        if (state == States.play || state == States.words)
                        {
                            if (packs[curpack] == trytext[curiface, 0])
                            {
                                if (curpos != SCREENWORDS || woff != WORDNUM - SCREENWORDS)
                                {
                                    // off is how far past one more full page the remaining rows
                                    // reach. A negative value pins woff at the last page, and the
                                    // cursor takes the rest, capped at the last visible row. From
                                    // row 0: off = 16 - 0 - 18 - 0 = -2, so woff becomes 7 and
                                    // curpos 2, which is row 9.
                                    int off = WORDNUM - woff - 2 * SCREENWORDS - curpos;

                                    if (off < 0)
                                    {
                                        woff = WORDNUM - SCREENWORDS;
                                        curpos -= off;
                                        if (curpos > SCREENWORDS - 1)
                                        {
                                            curpos = SCREENWORDS - 1;
                                        }
                                    }
                                    else
                                    {
                                        woff += SCREENWORDS;
                                    }
                                    Repaint();
                                }
                            }
                            else
                            {
                                int size = curpSet.data.Count;
                                // A set with fewer rows than a screen has no scrolling, so the
                                // cursor jumps to its last row.
                                if (SCREENWORDS > size)
                                {
                                    curpos = curpSet.data.Count - 1;
                                    woff = 0;
                                    Repaint();
                                }
                                else if (curpos != SCREENWORDS || woff != size - SCREENWORDS)
                                {
                                    // Same arithmetic using the set size. Size 20 from row 0: off
                                    // = 2, so woff becomes 9, which is row 9. Pressed again: off =
                                    // 20 - 9 - 18 - 0 = -7, so woff becomes 11 and curpos 7, which
                                    // is row 18.
                                    int off = size - woff - 2 * SCREENWORDS - curpos;

                                    if (off < 0)
                                    {
                                        woff = size - SCREENWORDS;
                                        curpos -= off;
                                        if (curpos > SCREENWORDS - 1)
                                        {
                                            curpos = SCREENWORDS - 1;
                                        }
                                    }
                                    else
                                    {
                                        woff += SCREENWORDS;
                                    }
                                    Repaint();
                                }
                            }
                        }
                        break;
                    }

                // Jumps to the first row.
                case Keys.D3:
                    {
                        if (state == States.play || state == States.words)
                        {
                            if (curpos != 0 || woff != 0)
                            {
                                curpos = 0;
                                woff = 0;
                                Repaint();
                            }
                        }
                        break;
                    }
                // Jumps to the last row. Built-in table: curpos 8, woff 7, row 15. A set puts its
                // last row at the bottom of the screen, or on its own last row when it is shorter
                // than a screen. Example: 20 phrases give curpos 8, woff 11.
                case Keys.D9:
                    {
                        if (state == States.play || state == States.words)
                        {
                            if (packs[curpack] == trytext[curiface, 0])
                            {
                                if (curpos != SCREENWORDS || woff != WORDNUM - SCREENWORDS)
                                {
                                    curpos = SCREENWORDS - 1;
                                    woff = WORDNUM - SCREENWORDS;
                                    Repaint();
                                }
                            }
                            else
                            {

                                if (curpSet.data.Count > SCREENWORDS)
                                {
                                    curpos = SCREENWORDS - 1;
                                }
                                else
                                {
                                    curpos = curpSet.data.Count - 1;
                                }

                                {
                                    if (curpSet.data.Count > SCREENWORDS)
                                    {
                                        woff = curpSet.data.Count - SCREENWORDS;
                                    }
                                    else
                                    {
                                        woff = 0;
                                    }
                                    Repaint();
                                }
                            }
                        }

                        break;
                    }
            }

            // Reached after every branch, including those that close the form, so the next key is
            // accepted.
            working = 0;
        }

        /// <summary>
        /// Creates the update manager, restores the saved interface and checks modules for it. A
        /// stored value of 100 means no interface has been chosen yet. In that case the form starts
        /// on the interface list with the first interface highlighted instead of on the language
        /// list.
        /// </summary>
        private void MenuForm_Load(object sender, System.EventArgs e)
        {
            udm = new UpdateManager();
            curiface = udm.LoadIface();
            udm.CheckNewModules(curiface);

            state = States.lang;
            if (curiface == 100)
            {
                curiface = 0;
                state = States.interlang;
            }

            // The splash is shown modally after the first screen state is set, since Mono paints
            // the form while it shows.
            SplashForm splash = new SplashForm();
            splash.ShowDialog();
        }

        /// <summary>
        /// Draws one built-in phrase straight onto the paint event's Graphics: the word screen,
        /// then column 0 at y 45 and column FORLANG at y 135. Each text is cut to 20 characters
        /// plus "...". It reads the columns directly, without indexes, and has no phrase-set
        /// branch.
        /// </summary>
        private void DrawPlay(PaintEventArgs e)
        {

            GraphicsUnit gu = GraphicsUnit.Pixel;
            ImageAttributes imageAttr = new ImageAttributes();
            Font font = new Font(FontFamily.GenericSansSerif, 10, FontStyle.Bold);

            e.Graphics.DrawImage(wrdscrbmp[curiface], new Rectangle(0, 0, wrdscrbmp[curiface].Width, wrdscrbmp[curiface].Height),
                                 0, 0, wrdscrbmp[curiface].Width, wrdscrbmp[curiface].Height, gu, imageAttr);

            String str = words[woff + curpos, 0];

            if (str.Length > 20)
            {
                str = str.Substring(0, 20) + "...";
            }

            e.Graphics.DrawString(str, font, new SolidBrush(Color.White), 13, 45);

            str = words[woff + curpos, FORLANG];

            if (str.Length > 20)
            {
                str = str.Substring(0, 20) + "...";
            }


            e.Graphics.DrawString(str, font, new SolidBrush(Color.White), 13, 135);
        }


        /// <summary>
        /// Returns the source text of row pos in curpSet, or its translation when dest is 1. Any
        /// other dest gives the source.
        /// </summary>
        private string GetWord(int pos, int dest)
        {
            if (dest == 1)
            {
                return ((DataItem)curpSet.data[pos]).dst;
            }
            else
            {
                return ((DataItem)curpSet.data[pos]).src;
            }
        }
        /// <summary>
        /// Breaks text into lines no wider than 140 px. Each line starts as the next 20 characters,
        /// is shortened until it fits, then is cut back to the last space, hyphen or comma, which
        /// stays at the end of the line. With no such character the line is a single character. A
        /// remainder shorter than 20 characters starts as the whole remainder.
        /// </summary>
        private String[] SplitString(string word, Graphics g, Font font)
        {
            ArrayList ar = new ArrayList();
            int start = 0;
            // Runs only while the remainder is wider than 140 px. The last remainder, which fits,
            // is added after the loop.
            while (g.MeasureString(word.Substring(start, word.Length - start), font).Width > 140)
            {
                // When fewer than 20 characters remain, pos starts at their count. The inner loop
                // then shrinks pos at least once because this remainder is known to be too wide,
                // so word[start + pos] stays inside the string.
                int pos = Math.Min(20, word.Length - start);
                while (g.MeasureString(word.Substring(start, pos), font).Width > 140)
                {
                    pos--;
                }
                // The search starts at the character just after the slice that fits. So a space
                // right after that slice keeps the whole slice, plus the space, on this line.
                for (; pos > 0; pos--)
                {
                    if (word[start + pos] == ' ' || word[start + pos] == '-' || word[start + pos] == ',')
                    {
                        break;
                    }
                }
                // Takes pos + 1 characters, so the break character ends this line and the next
                // line starts after it.
                ar.Add(word.Substring(start, pos + 1));
                start += (pos + 1);
            }
            ar.Add(word.Substring(start, word.Length - start));
            return (String[])ar.ToArray(typeof(String));
        }

        /// <summary>
        /// Draws the lines centred across the form, 7 px left of centre, and stacks them 20 px
        /// apart around ypos: y = ypos - 10 × count + 20 × i. Three lines at ypos 50 land at 20, 40
        /// and 60, so longer texts grow both up and down.
        /// </summary>
        private void PrintOut(String[] sw, Graphics g, Font font, int ypos)
        {

            Brush brush = new SolidBrush(Color.White);

            int length = sw.Length;
            for (int i = 0; i < length; i++)
            {
                g.DrawString(sw[i], font, brush, ClientSize.Width / 2 - g.MeasureString(sw[i], font).Width / 2 - 7, ypos - ((length) * 10 * (1 - ((float)i / length) * 2)));
            }
            brush.Dispose();
        }

        /// <summary>
        /// Draws one line centred on the form width at ypos, without PrintOut's 7 px shift.
        /// </summary>
        private void PrintOutG(String sw, Graphics g, Font font, int ypos)
        {

            Brush brush = new SolidBrush(Color.White);

            g.DrawString(sw, font, brush, ClientSize.Width / 2 - g.MeasureString(sw, font).Width / 2, ypos);
        }

        /// <summary>
        /// Builds the phrase screen in the buffer: the background, the target language's flag, the
        /// source text centred around y 50 and the translation around y 148, each wrapped by
        /// SplitString. Built-in rows take their columns through indexes, and set rows come from
        /// GetWord. The finished buffer is then copied to g.
        /// </summary>
        private void DrawPlayG(Graphics g)
        {
            GraphicsUnit gu = GraphicsUnit.Pixel;
            ImageAttributes imageAttr = new ImageAttributes();
            Font font = new Font(FontFamily.GenericSansSerif, 10, FontStyle.Bold);

            gr.DrawImage(wrdscrbmp[curiface], new Rectangle(0, 0, wrdscrbmp[curiface].Width, wrdscrbmp[curiface].Height),
                                0, 0, wrdscrbmp[curiface].Width, wrdscrbmp[curiface].Height, gu, imageAttr);

            // The flag uses the same indexes mapping as the text, so under the French interface
            // position 1 shows the English flag.
            gr.DrawImage(flags[indexes[curiface, FORLANG]], new Rectangle(155, 131, flags[indexes[curiface, FORLANG]].Width, flags[indexes[curiface, FORLANG]].Height),
                                0, 0, flags[indexes[curiface, FORLANG]].Width, flags[indexes[curiface, FORLANG]].Height, gu, imageAttr);


            String str;
            if (packs[curpack] == trytext[curiface, 0])
            {
                str = words[woff + curpos, indexes[curiface, 0]];
                String[] strspl0 = SplitString(str, gr, font);
                PrintOut(strspl0, gr, font, 50);

                str = words[woff + curpos, indexes[curiface, FORLANG]];
                String[] strspl1 = SplitString(str, gr, font);
                PrintOut(strspl1, gr, font, 148);
            }
            else
            {
                str = GetWord(woff + curpos, 0);
                String[] strspl0 = SplitString(str, gr, font);
                PrintOut(strspl0, gr, font, 50);

                str = GetWord(woff + curpos, 1);
                String[] strspl1 = SplitString(str, gr, font);
                PrintOut(strspl1, gr, font, 148);
            }

            Rectangle rectDest = new Rectangle(0, 0, ClientSize.Width, ClientSize.Height);
            g.DrawImage(b, rectDest, rectDest, gu);
            font.Dispose();
            imageAttr.Dispose();
        }

        /// <summary>
        /// Plays the sound of the selected row. cp records the channels already playing. The loop
        /// then closes the previous stream, opens this row's file and starts it. It repeats every
        /// 30 ms until one more channel plays than recorded, and gives up after 100 tries. cp keeps
        /// the recorded count so MenuForm_KeyDown ignores keys while that sound plays.
        /// </summary>
        private void PlayCurWord()
        {
            cp = FSOUND_GetChannelsPlaying();

            // FMOD is initialised on every play, at 11025 Hz with 2 software channels. A failed
            // init closes the form and plays nothing.
            if (!FSOUND_Init(11025, 2, 0))
            {
                Close();
                return;
            }

            // Example: with nothing playing, cp is 0, so the loop repeats until one channel plays,
            // sleeping about 3 seconds in all at most.
            for (int i = 0; (FSOUND_GetChannelsPlaying() < (cp + 1)) && i < 100; i++)
            {
                FSOUND_Stream_Close(stream);
                if (packs[curpack] == trytext[curiface, 0])
                {
                    // The name is DIR plus the file for this row and target column, followed by a
                    // NUL so the native side gets a terminated string. It is encoded as UTF-8
                    // bytes.
                    stream = FSOUND_Stream_Open(System.Text.Encoding.UTF8.GetBytes
                                            (DIR + files[curpos + woff, indexes[curiface, FORLANG]] + "\0"), 0x00000000, 0, 0);

                }
                else
                {
                    // Set rows name their own sound file, also looked for under DIR.
                    String fn = ((DataItem)curpSet.data[curpos + woff]).snd;
                    stream = FSOUND_Stream_Open(System.Text.Encoding.UTF8.GetBytes
                                                 (DIR + fn + "\0"), 0x00000000, 0, 0);
                }
                FSOUND_Stream_Play(-1, stream);
                Thread.Sleep(30);
            }
        }

        /// <summary>
        /// Builds the word list: the background, a cursor at row curpos, then up to SCREENWORDS
        /// rows from woff. Built-in rows show the interface language's column. For a set, curpSet
        /// is first matched to the highlighted pack name, then its source texts are shown. Only the
        /// area of the background image is copied to g. From the options screen it is called with
        /// gr, so the list stays in the buffer under the menu.
        /// </summary>
        private void DrawWords(Graphics g)
        {
            Rectangle destRect = new Rectangle(0, 0, ClientSize.Width, ClientSize.Height);
            GraphicsUnit gunit = GraphicsUnit.Pixel;

            Rectangle r = new Rectangle(0, 0, menuim[curiface].Width, menuim[curiface].Height);
            destRect = r;

            gr.DrawImage(menuim[curiface], destRect, r, gunit);
            ImageAttributes imageAttr = new ImageAttributes();
            // The cursor's top-left pixel sets its transparent colour.
            imageAttr.SetColorKey(menucurbmp[curiface].GetPixel(0, 0), menucurbmp[curiface].GetPixel(0, 0));
            gr.DrawImage(menucurbmp[curiface], new Rectangle(10, 38 + 17 * curpos, menucurbmp[curiface].Width, menucurbmp[curiface].Height),
                         0, 0, menucurbmp[curiface].Width, menucurbmp[curiface].Height, gunit, imageAttr);

            Font font = new Font(FontFamily.GenericSansSerif, 10, FontStyle.Bold);
            Brush brush = new SolidBrush(Color.White);

            String str;
            if (packs[curpack] == trytext[curiface, 0])
            {
                for (int i = 0; i < SCREENWORDS; i++)
                {
                    str = words[i + woff, indexes[curiface, 0]];
                    if (str.Length > 20)
                    {
                        str = str.Substring(0, 20) + "...";
                    }

                    gr.DrawString(str, font, brush, 29, 38 + 17 * i);
                }
            }
            else
            {
                String colName = (String)packs[curpack];
                int i = 0;

                // Finds the set by its name, in the current interface, among the target language's
                // sets. The search has no upper bound, so the name must be among them. That holds
                // while packs was built from these same sets.
                if (curpSet == null)
                {
                    for (; ((PhraseSet)((ArrayList)udm.phSetsArr[FORLANG - 1])[i]).GetName(curiface) != colName; i++) ;
                    curpSet = (PhraseSet)((ArrayList)udm.phSetsArr[FORLANG - 1])[i];
                }
                else if (curpSet.GetName(curiface) != colName)
                {
                    for (; ((PhraseSet)((ArrayList)udm.phSetsArr[FORLANG - 1])[i]).GetName(curiface) != colName; i++) ;
                    curpSet = (PhraseSet)((ArrayList)udm.phSetsArr[FORLANG - 1])[i];
                }

                int size = curpSet.data.Count;
                // A set shorter than a screen shows only its own rows. For example, 5 phrases draw
                // 5 lines.
                int ws = ((size < SCREENWORDS) ? size : SCREENWORDS);

                for (int j = 0; j < ws; j++)
                {
                    str = ((DataItem)curpSet.data[j + woff]).src;
                    if (str.Length > 20)
                    {
                        str = str.Substring(0, 20) + "...";
                    }
                    gr.DrawString(str, font, brush, 29, 38 + 17 * j);
                }
            }


            g.DrawImage(b, r, r, gunit);
            brush.Dispose();
            font.Dispose();
            imageAttr.Dispose();
        }

        /// <summary>
        /// Builds the target-language list: five lines of "interface language - target" on rows 0
        /// to 4, with the cursor on row FORLANG - 1. Clearing curpSet first makes DrawWords look
        /// the set up again after a new language or pack is chosen.
        /// </summary>
        private void DrawLangs(Graphics g)
        {

            curpSet = null;

            Rectangle destRect = new Rectangle(0, 0, ClientSize.Width, ClientSize.Height);
            GraphicsUnit gunit = GraphicsUnit.Pixel;

            Rectangle r = new Rectangle(0, 0, menuim[curiface].Width, menuim[curiface].Height);

            Brush brush = new SolidBrush(Color.White);
            Font font = new Font(FontFamily.GenericSansSerif, 10, FontStyle.Bold);


            gr.DrawImage(lngscrbmp[curiface], destRect, r, gunit);

            ImageAttributes imageAttr = new ImageAttributes();
            gr.DrawImage(menucurbmp[curiface], new Rectangle(10, 38 + 17 * (FORLANG - 1), menucurbmp[curiface].Width, menucurbmp[curiface].Height),
                         0, 0, menucurbmp[curiface].Width, menucurbmp[curiface].Height, gunit, imageAttr);

            for (int i = 1; i < LANGNUM; i++)
            {
                String str = langs[curiface, 0] + " - " + langs[curiface, i];
                gr.DrawString(str, font, brush, 29, 38 + 17 * (i - 1));
            }

            g.DrawImage(b, destRect, destRect, gunit);
            brush.Dispose();
            font.Dispose();

        }

        /// <summary>
        /// Builds the pack list: the background, the right-hand 76 px of the menu bar at the
        /// bottom, a cursor at curppos, then up to SCREENWORDS names from wpoff. The last name in
        /// packs, the purchase label, is drawn in red.
        /// </summary>
        private void DrawPacks(Graphics g)
        {
            Brush brush = new SolidBrush(Color.White);

            Rectangle destRect = new Rectangle(0, 0, ClientSize.Width, ClientSize.Height);
            GraphicsUnit gunit = GraphicsUnit.Pixel;

            Rectangle r = new Rectangle(0, 0, lngscrbmp[curiface].Width, lngscrbmp[curiface].Height);

            gr.DrawImage(lngscrbmp[curiface], destRect, r, gunit);

            gr.DrawImage(menubarbmp[curiface], new Rectangle(100, 200, 76, 20), new Rectangle(100, 0, 76, 20), gunit);

            Font font = new Font(FontFamily.GenericSansSerif, 10, FontStyle.Bold);

            ImageAttributes imageAttr = new ImageAttributes();
            gr.DrawImage(menucurbmp[curiface], new Rectangle(10, 38 + 17 * curppos, menucurbmp[curiface].Width, menucurbmp[curiface].Height),
                        0, 0, menucurbmp[curiface].Width, menucurbmp[curiface].Height, gunit, imageAttr);

            int size = packs.Count;
            int n = ((size < SCREENWORDS) ? size : SCREENWORDS);

            for (int i = 0; i < n; i++)
            {
                String colName = (string)packs[i + wpoff];

                // A name wider than 140 px loses 3 characters at a time until it measures 130 px
                // or less, then gets "...". A 30-character name that fits at 27 characters becomes
                // those 27 plus "...".
                if (gr.MeasureString(colName, font).Width > 140)
                {
                    int pos = 1;
                    while (gr.MeasureString(colName.Substring(0, colName.Length - (pos * 3)), font).Width > 130)
                    {
                        pos++;
                    }
                    colName = colName.Substring(0, colName.Length - (pos * 3));
                    colName += "...";
                }

                // Switches to red for the last entry. Since that entry is the final item, no later
                // line uses the red brush.
                if (i + wpoff == size - 1)
                {
                    brush.Dispose();
                    brush = new SolidBrush(Color.Red);
                }
                gr.DrawString(colName, font, brush, 29, 38 + 17 * i);
            }

            g.DrawImage(b, destRect, destRect, gunit);
            brush.Dispose();
            font.Dispose();

        }

        /// <summary>
        /// Builds the interface list with the names on rows 1 and 2, the cursor on row curiface +
        /// 1, and row 0 left empty. The background and cursor images are those of the highlighted
        /// interface.
        /// </summary>
        private void DrawIfaces(Graphics g)
        {
            Brush brush = new SolidBrush(Color.White);

            Rectangle destRect = new Rectangle(0, 0, ClientSize.Width, ClientSize.Height);
            GraphicsUnit gunit = GraphicsUnit.Pixel;

            Rectangle r = new Rectangle(0, 0, menuim[curiface].Width, menuim[curiface].Height);
            gr.DrawImage(lngscrbmp[curiface], destRect, r, gunit);

            ImageAttributes imageAttr = new ImageAttributes();
            gr.DrawImage(menucurbmp[curiface], new Rectangle(10, 38 + 17 * (curiface + 1), menucurbmp[curiface].Width, menucurbmp[curiface].Height),
                         0, 0, menucurbmp[curiface].Width, menucurbmp[curiface].Height, gunit, imageAttr);

            Font font = new Font(FontFamily.GenericSansSerif, 10, FontStyle.Bold);
            for (int i = 0; i < IFACENUM; i++)
            {
                String str = ifaces[i];
                gr.DrawString(str, font, brush, 29, 38 + 17 * (i + 1));
            }

            g.DrawImage(b, destRect, destRect, gunit);
            brush.Dispose();
            font.Dispose();

        }

        /// <summary>
        /// Draws the whole current screen onto a new Graphics for the form. Most states build the
        /// screen in the buffer and copy it through their Draw method. Help, upgrade and adult draw
        /// one full image straight onto the form.
        /// </summary>
        private void Repaint()
        {
            Graphics g = this.CreateGraphics();
            Rectangle destRect = new Rectangle(0, 0, ClientSize.Width, ClientSize.Height);
            GraphicsUnit gunit = GraphicsUnit.Pixel;

            Rectangle r = new Rectangle(0, 0, menuim[curiface].Width, menuim[curiface].Height);
            destRect = r;

            ImageAttributes imageAttr;
            Font font;

            Brush brush = new SolidBrush(Color.White);
            switch (state)
            {

                // The exit prompt is drawn over the language list in the lower 102 px, with its
                // top-left pixel as the transparent colour.
                case States.exiting:
                    {
                        DrawLangs(g);
                        imageAttr = new ImageAttributes();
                        imageAttr.SetColorKey(exbmp[curiface].GetPixel(0, 0), exbmp[curiface].GetPixel(0, 0));
                        g.DrawImage(exbmp[curiface], new Rectangle(0, 118, 176, 102),
                                    0, 0, exbmp[curiface].Width, exbmp[curiface].Height, gunit, imageAttr);
                        break;
                    }
                case States.words:
                    {
                        DrawWords(g);
                        break;
                    }

                case States.lang:
                    {
                        DrawLangs(g);
                        break;
                    }


                case States.interlang:
                    {
                        DrawIfaces(g);
                        break;
                    }

                case States.packs:
                    {
                        DrawPacks(g);
                        break;
                    }

                // The word list is drawn only on the first repaint after F1. Later repaints for
                // cursor moves draw the bar, the menu box, the cursor and the six labels over what
                // the buffer already holds.
                case States.options:
                    {
                        if (initial == 1)
                        {
                            DrawWords(gr);
                            initial = 0;
                        }
                        {
                            imageAttr = new ImageAttributes();
                            gr.DrawImage(menubarbmp[curiface], new Rectangle(0, 200, menubarbmp[curiface].Width, menubarbmp[curiface].Height),
                                   0, 0, menubarbmp[curiface].Width, menubarbmp[curiface].Height, gunit, imageAttr);

                            imageAttr = new ImageAttributes();
                            imageAttr.SetColorKey(optmbmp[curiface].GetPixel(0, 0), optmbmp[curiface].GetPixel(0, 0));
                            gr.DrawImage(optmbmp[curiface], new Rectangle(2, 95, optmbmp[curiface].Width, optmbmp[curiface].Height),
                                         0, 0, optmbmp[curiface].Width, optmbmp[curiface].Height, gunit, imageAttr);

                            imageAttr = new ImageAttributes();
                            imageAttr.SetColorKey(optcurbmp[curiface].GetPixel(0, 0), optcurbmp[curiface].GetPixel(0, 0));
                            // The cursor and the labels share a 14 px row pitch, with the cursor 2
                            // px lower. Item 3 has its cursor at y 147 and its label at y 145.
                            gr.DrawImage(optcurbmp[curiface], new Rectangle(6, 105 + optcur * 14, optcurbmp[curiface].Width, optcurbmp[curiface].Height),
                                         0, 0, optcurbmp[curiface].Width, optcurbmp[curiface].Height, gunit, imageAttr);

                            font = new Font(FontFamily.GenericSansSerif, 10, FontStyle.Bold);

                            for (int i = 0; i < 6; i++)
                            {
                                gr.DrawString(options[curiface, i], font, brush, 13, 103 + i * 14);
                            }

                            g.DrawImage(b, destRect, destRect, gunit);
                        }

                        break;
                    }

                // About screen: the background, a blank bottom bar and seven lines of text centred
                // at fixed heights.
                case States.about:
                    {
                        {
                            imageAttr = new ImageAttributes();
                            gr.DrawImage(menuim[curiface], destRect, r, gunit);

                            gr.DrawImage(empbtmbmp, new Rectangle(0, 200, empbtmbmp.Width, empbtmbmp.Height),
                                        0, 0, empbtmbmp.Width, empbtmbmp.Height, gunit, imageAttr);

                            font = new Font(FontFamily.GenericSansSerif, 10, FontStyle.Bold);

                            PrintOutG(abouttext[curiface, 0], gr, font, 35);
                            PrintOutG(abouttext[curiface, 1], gr, font, 55);
                            PrintOutG(abouttext[curiface, 3], gr, font, 80);
                            PrintOutG(abouttext[curiface, 4], gr, font, 100);
                            PrintOutG(abouttext[curiface, 6], gr, font, 125);
                            PrintOutG(abouttext[curiface, 7], gr, font, 145);
                            PrintOutG(abouttext[curiface, 10], gr, font, 170);
                            g.DrawImage(b, destRect, destRect, gunit);

                        }

                        break;
                    }

                case States.help:
                    {
                        {
                            imageAttr = new ImageAttributes();
                            g.DrawImage(helpbmp[curiface], new Rectangle(0, 0, helpbmp[curiface].Width, helpbmp[curiface].Height),
                                        0, 0, helpbmp[curiface].Width, helpbmp[curiface].Height, gunit, imageAttr);
                        }

                        break;
                    }

                case States.upgrade:
                    {
                        {
                            imageAttr = new ImageAttributes();
                            g.DrawImage(upgbmp[curiface], new Rectangle(0, 0, upgbmp[curiface].Width, upgbmp[curiface].Height),
                                        0, 0, upgbmp[curiface].Width, upgbmp[curiface].Height, gunit, imageAttr);
                        }

                        break;
                    }

                case States.adult:
                    {
                        {
                            imageAttr = new ImageAttributes();
                            g.DrawImage(adbmp[curiface], new Rectangle(0, 0, adbmp[curiface].Width, adbmp[curiface].Height),
                                        0, 0, adbmp[curiface].Width, adbmp[curiface].Height, gunit, imageAttr);
                        }

                        break;
                    }


                case States.translate:
                    {
                        DrawPlayG(g);
                        break;

                    }
                case States.play:
                    {
                        DrawPlayG(g);
                        break;
                    }
                case States.playall:
                    {
                        DrawPlayG(g);
                        break;
                    }
            }
            g.Dispose();
            brush.Dispose();
        }

        /// <summary>
        /// Every paint request redraws the current screen in full through Repaint, which uses its
        /// own Graphics rather than the event's.
        /// </summary>
        private void MenuForm_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
        {
            Repaint();
        }

        /// <summary>
        /// Closes the last stream and shuts the sound library down whenever the form closes.
        /// </summary>
        private void MenuForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            FSOUND_Stream_Close(stream);
            FSOUND_Close();
        }
        #endregion UI events
        /// <summary>
        /// Receives the new process's handles and ids from CreateProcess. The field order matches
        /// the native structure.
        /// </summary>
        public struct ProcessInfo
        {
            public IntPtr hProcess;
            public IntPtr hThread;
            public int ProcessId;
            public int ThreadId;
        }


        /// <summary>
        /// Orders pack names by where they first occur in a fixed catalogue string for the
        /// interface, so known packs keep a set order. A name not in the string gets index -1 and
        /// sorts before every known name. Compare never returns 0.
        /// </summary>
        private class CMySort : System.Collections.IComparer
        {
            private int iface;

            public CMySort(int iface)
            {
                this.iface = iface;
            }

            public int Compare(object x, object y)
            {
                String[] catalogues = {"Popular Phrases 1 Popular Phrases 2 Popular Phrases 3 HOLIDAY PHRASES Holiday Phrases Eating Out CHAT UP LINES Chat Up Lines COOL LINGO & SWEAR WORDS Cool Lingo ",
                             "Expressions Populaires 1 Expressions Populaires 2 Expressions Populaires 3 En Vacances Au Restaurant La Drague Familiarités et Grossièretés"};
                String str = catalogues[iface];
                // Example: "Popular Phrases 2" is found at 18 and "Eating Out" further on, so
                // Compare("Eating Out", "Popular Phrases 2") returns 1.
                int ix = str.IndexOf((String)x);
                int iy = str.IndexOf((String)y);

                // Equal positions, as for a name compared with itself, return 1.
                if (ix < iy)
                {
                    return -1;
                }
                else
                    return 1;
            }
        }
    }
}
