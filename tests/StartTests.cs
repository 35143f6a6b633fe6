/*
 * Check how MenuForm opens and how modules are filed. Start(100) writes no iface.txt, so LoadIface
 * returns 100 and the form is expected to show the interface picker on English; a saved interface
 * goes straight to the language list. Picking an interface is expected to save it and reload
 * modules, and CheckNewModules to file each module by interface and pair.
 */
using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace GardeLia
{
    public class StartTests : MenuFormTest
    {
        [Fact]
        public void FirstStartOpensTheInterfacePicker()
        {
            TestForm form = Start(100);

            Assert.Equal("interlang", form.State);
            Assert.Equal(0, form.Get<int>("curiface"));
        }

        [Fact]
        public void SavedInterfaceOpensTheLanguageList()
        {
            TestForm form = Start(1);

            Assert.Equal("lang", form.State);
            Assert.Equal(1, form.Get<int>("curiface"));
        }

        [Fact]
        public void PickingFrenchSavesItAndLoadsItsModules()
        {
            WriteModule("fr.mod", "1|2\nHoliday Phrases|En Vacances\nThank you|Danke|ger-h01.mp5\n");
            TestForm form = Start(100);

            // Down moves from English, row 0, to French, row 1; Enter is expected to save "1" and
            // reload, so fr.mod, interface 1 pair 2, lands at index 1.
            form.Press(Keys.Down, Keys.Enter);

            Assert.Equal("lang", form.State);
            Assert.Equal("1", File.ReadAllText(DIR + "iface.txt"));
            ArrayList sets = (ArrayList)form.Get<UpdateManager>("udm").phSetsArr[1];
            Assert.Equal("En Vacances", ((PhraseSet)sets[0]).GetName(1));
        }

        [Fact]
        public void ModulesGoUnderTheirPairForTheirInterfaceOnly()
        {
            WriteModule("a.mod", "0|3\nHoliday Phrases|En Vacances\nWhere is the beach?|¿Dónde está la playa?|esp-h01.mp5\n");
            WriteModule("b.mod", "0|3\nEating Out|Au Restaurant\nThe bill|La cuenta|esp-e01.mp5\n");
            WriteModule("c.mod", "1|1\nHoliday Phrases|En Vacances\nMerci|Thank you|en-h01.mp5\n");
            TestForm form = Start(0);

            ArrayList phSetsArr = form.Get<UpdateManager>("udm").phSetsArr;
            // c.mod is for interface 1 and skipped under interface 0, so only index 2, pair 3,
            // holds a list.
            Assert.Equal(new Object[] { null, null, null, null }, new Object[] { phSetsArr[0], phSetsArr[1], phSetsArr[3], phSetsArr[4] });
            ArrayList sets = (ArrayList)phSetsArr[2];
            String[] names = { ((PhraseSet)sets[0]).GetName(0), ((PhraseSet)sets[1]).GetName(0) };
            // Sorted because the two modules load in the order DIR lists them.
            Array.Sort(names);
            Assert.Equal(new String[] { "Eating Out", "Holiday Phrases" }, names);
        }
    }
}
