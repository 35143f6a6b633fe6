/*
 * Drive a started TestForm by key presses and check the state, fields and sound file it reaches,
 * each test starting from a DIR emptied by MenuFormTest. Modules written before Start are loaded
 * at startup; tests without a module rely on phrases the form shows with no module installed. From
 * the language list, Enter opens a pair's packs, Enter on a pack opens its phrases, Enter on a
 * phrase opens the play screen, and F2 steps back.
 */
using System;
using System.Collections;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace GardeLia
{
    public class JobTests : MenuFormTest
    {
        [Fact]
        public void EnterOnAPairOpensItsPacks()
        {
            TestForm form = Start(0);

            // Two Downs move from the first row to the third, so Enter is expected to store 3, the
            // 1-based pair position, in FORLANG.
            form.Press(Keys.Down, Keys.Down, Keys.Enter);

            Assert.Equal("packs", form.State);
            Assert.Equal(3, form.Get<int>("FORLANG"));
        }

        [Fact]
        public void PacksAreTryOrTheModulesInCatalogueOrderThenBuy()
        {
            WriteModule("eating.mod", "0|1\nEating Out|Au Restaurant\nThe bill|L'addition|fr-e01.mp5\n");
            WriteModule("holiday.mod", "0|1\nHoliday Phrases|En Vacances\nThe beach|La plage|fr-h01.mp5\n");
            TestForm form = Start(0);
            // Eating Out first, whatever order DIR lists the files in.
            ArrayList sets = (ArrayList)form.Get<UpdateManager>("udm").phSetsArr[0];
            // The list is reversed in place on the UpdateManager the form holds, before any pack
            // screen is opened.
            if (((PhraseSet)sets[0]).GetName(0) != "Eating Out")
            {
                sets.Reverse();
            }

            form.Press(Keys.Down, Keys.Enter);
            Assert.Equal(new Object[] { "Try", "Buy" }, form.Get<ArrayList>("packs").ToArray());

            // F2 leaves the packs for the language list, where the test expects the cursor still
            // on row 2, so Up reaches pair 1.
            form.Press(Keys.F2, Keys.Up, Keys.Enter);
            // Pair 1 has modules, so Try is gone and the names come in reverse of the list order,
            // which was Eating Out then Holiday Phrases.
            Assert.Equal(new Object[] { "Holiday Phrases", "Eating Out", "Buy" }, form.Get<ArrayList>("packs").ToArray());

            form.Press(Keys.Down, Keys.Enter);
            Assert.Equal("words", form.State);
            Assert.Equal("Eating Out", form.Get<PhraseSet>("curpSet").GetName(0));
        }

        [Fact]
        public void BrowsingScrollsPagesAndStopsAtTheLastPhrase()
        {
            WriteModule("short.mod", "0|2\nHoliday Phrases|En Vacances\nOne|Eins|ger-h01.mp5\nTwo|Zwei|ger-h02.mp5\nThree|Drei|ger-h03.mp5\n");
            TestForm form = Start(0);
            form.Press(Keys.Enter, Keys.Enter);

            // A page holds nine rows, 0 to 8: eight Downs bring the cursor to row 8 and the ninth
            // scrolls the offset to 1.
            form.Press(Keys.Down, 9);
            Assert.Equal(new int[] { 1, 8 }, form.Row);
            form.Press(Keys.D3, Keys.D7);
            Assert.Equal(new int[] { 7, 2 }, form.Row);
            // The test expects offset 7, row 8, index 15, to be the last phrase, with Down leaving
            // the cursor there.
            form.Press(Keys.D9, Keys.Down);
            Assert.Equal(new int[] { 7, 8 }, form.Row);

            form.Press(Keys.F2, Keys.F2, Keys.Down, Keys.Enter, Keys.Enter);
            // This pair's first pack is the three-phrase module, so five Downs stop on row 2 with
            // no scroll.
            form.Press(Keys.Down, 5);
            Assert.Equal(new int[] { 0, 2 }, form.Row);
        }

        [Fact]
        public void PhraseScreenWrapsAround()
        {
            TestForm form = Start(0);

            form.Press(Keys.Enter, Keys.Enter, Keys.Enter);
            Assert.Equal("play", form.State);
            form.Press(Keys.Up);
            // Up from the first phrase goes to the last, index 15, and Down from there back to
            // index 0.
            Assert.Equal(new int[] { 7, 8 }, form.Row);
            form.Press(Keys.Down);
            Assert.Equal(new int[] { 0, 0 }, form.Row);
        }

        [Fact]
        public void PlayOpensThePhrasesSoundFile()
        {
            WriteModule("german.mod", "0|2\nHoliday Phrases|En Vacances\nThe beach|Der Strand|ger-h01.mp5\n");
            TestForm form = Start(0);

            form.Press(Keys.Down, Keys.Down, Keys.Enter, Keys.Enter, Keys.Down, Keys.Enter, Keys.Enter);
            // Sound reads the file name held in the stream field, so the path is DIR plus the
            // phrase's sound field.
            Assert.Equal(DIR + "esp-02.mp5", form.Sound);

            // Keys wait while the sound plays.
            Thread.Sleep(1100);
            // Three F2s climb from play to the language list; Up then selects pair 2, whose first
            // pack is the German module.
            form.Press(Keys.F2, Keys.F2, Keys.F2, Keys.Up, Keys.Enter, Keys.Enter, Keys.Enter, Keys.Enter);
            Assert.Equal(DIR + "ger-h01.mp5", form.Sound);

            form = Start(1);
            form.Press(Keys.Enter, Keys.Enter, Keys.Enter, Keys.Enter);
            Assert.Equal(DIR + "en-01.mp5", form.Sound);
        }

        [Fact]
        public void OptionsPlayGoToTheLanguagesAndExit()
        {
            TestForm form = Start(0);

            form.Press(Keys.Enter, Keys.Enter, Keys.F1);
            Assert.Equal("options", form.State);
            form.Press(Keys.Down, Keys.Enter);
            Assert.Equal("play", form.State);
            Assert.Equal(DIR + "fr-01.mp5", form.Sound);

            Thread.Sleep(1100);
            // F2 leaves play for the phrase list, F1 opens the options again, and their third
            // entry leads to the languages.
            form.Press(Keys.F2, Keys.F1, Keys.Down, Keys.Down, Keys.Enter);
            Assert.Equal("lang", form.State);

            form.Press(Keys.Enter, Keys.Enter, Keys.F1);
            // Five Downs reach the sixth option, and Enter on it disposes the form.
            form.Press(Keys.Down, 5);
            form.Press(Keys.Enter);
            Assert.True(form.IsDisposed);
        }

        [Fact]
        public void HelpAndAboutGoBackToThePhraseList()
        {
            TestForm form = Start(0);

            form.Press(Keys.Enter, Keys.Enter, Keys.F1, Keys.Down, Keys.Down, Keys.Down, Keys.Enter);
            Assert.Equal("help", form.State);
            form.Press(Keys.F2);
            Assert.Equal("words", form.State);

            form.Press(Keys.F1);
            form.Press(Keys.Down, 4);
            form.Press(Keys.Enter);
            Assert.Equal("about", form.State);
            form.Press(Keys.F2);
            Assert.Equal("words", form.State);
        }

        [Fact]
        public void BuyOpensTheUpgradeScreenThenTheStore()
        {
            TestForm form = Start(0);

            form.Press(Keys.Enter, Keys.Down, Keys.Enter);
            Assert.Equal("upgrade", form.State);
            form.Press(Keys.F2);
            Assert.Equal("packs", form.State);

            // The test expects the packs cursor still on Buy, so Enter opens the upgrade screen
            // again and the next Enter disposes the form.
            form.Press(Keys.Enter, Keys.Enter);
            Assert.True(form.IsDisposed);
        }

        [Fact]
        public void CoolLingoShowsTheAdultWarningFirst()
        {
            WriteModule("cool.mod", "0|1\nCool Lingo|Cool Lingo\nCool|Génial|fr-c01.mp5\n");
            TestForm form = Start(0);

            form.Press(Keys.Enter, Keys.Enter);
            Assert.Equal("adult", form.State);
            form.Press(Keys.F2);
            Assert.Equal("packs", form.State);

            // The first Enter brings up the warning again and the second passes it to the phrases.
            form.Press(Keys.Enter, Keys.Enter);
            Assert.Equal("words", form.State);
            Assert.Equal("Cool Lingo", form.Get<PhraseSet>("curpSet").GetName(0));
        }

        [Fact]
        public void ExitPromptReturnsOrQuits()
        {
            TestForm form = Start(0);

            form.Press(Keys.F2);
            Assert.Equal("exiting", form.State);
            form.Press(Keys.F2);
            Assert.Equal("lang", form.State);

            // From the language list F2 opens the exit prompt again, and there F1 quits.
            form.Press(Keys.F2, Keys.F1);
            Assert.True(form.IsDisposed);
        }
    }
}
