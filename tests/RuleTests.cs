/*
 * Check two rules of MenuForm directly: how its private SplitString wraps a phrase into lines, and
 * where page-up lands near the top of the phrase list.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Xunit;

namespace GardeLia
{
    public class RuleTests : MenuFormTest
    {
        [Fact]
        public void SplitStringBreaksAtASpaceHyphenOrCommaWithin140Px()
        {
            Font font = new Font(FontFamily.GenericSansSerif, 10, FontStyle.Bold);
            Graphics g = Graphics.FromImage(new Bitmap(176, 220));
            // The form is never started here; SplitString is reached by reflection.
            TestForm form = new TestForm();

            // A long phrase, and one under 20 characters that is still wider than 140 px.
            foreach (String phrase in new String[] { "Comment allez-vous? Ça va? Hoe maakt u het, meneer?", "Je ne comprends pas" })
            {
                String[] lines = form.SplitString(phrase, g, font);

                Assert.True(lines.Length > 1);
                Assert.Equal(phrase, String.Join("", lines));
                for (int i = 0; i < lines.Length; i++)
                {
                    // Trailing break characters are trimmed before measuring, so only the text up
                    // to the break must fit in 140 px, while the join above proves no character is
                    // dropped.
                    Assert.True(g.MeasureString(lines[i].TrimEnd(' ', '-', ','), font).Width <= 140);
                    if (i < lines.Length - 1)
                    {
                        Assert.Contains(lines[i][lines[i].Length - 1], " -,");
                    }
                }
            }
        }

        [Fact]
        public void PageUpNearTheTopGoesToTheFirstPhrase()
        {
            TestForm form = Start(0);
            form.Press(Keys.Enter, Keys.Enter);
            // Eight Downs fill rows 0 to 8 and four more scroll to offset 4; six Ups then move the
            // cursor to row 2 with no scroll.
            form.Press(Keys.Down, 12);
            form.Press(Keys.Up, 6);
            Assert.Equal(new int[] { 4, 2 }, form.Row);

            // From offset 4 a full page up is not possible, so D1 is expected to stop at the first
            // phrase.
            form.Press(Keys.D1);
            Assert.Equal(new int[] { 0, 0 }, form.Row);
        }
    }
}
