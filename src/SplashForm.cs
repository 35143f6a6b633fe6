/*
 * Shows a maximised black window whose only control is a centred, bold white label repeating the
 * window title, and closes it after two seconds. The constructor builds the label, styles the form
 * and then starts the timer. timer_Tick disables the timer before closing, so the tick cannot fire
 * a second time.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace GardeLia
{
    /// <summary>
    /// The splash MenuForm_Load shows modally: the window title on a black screen, closed by its
    /// timer after two seconds.
    /// </summary>
    public class SplashForm : System.Windows.Forms.Form
    {
        private Timer timer = new Timer();

        public SplashForm()
        {
            Label title = new Label();
            title.Dock = DockStyle.Fill;
            title.TextAlign = ContentAlignment.MiddleCenter;
            title.ForeColor = Color.White;
            title.Font = new Font(FontFamily.GenericSansSerif, 14, FontStyle.Bold);

            this.ClientSize = new System.Drawing.Size(178, 191);
            this.Text = "Peldaro";
            this.BackColor = Color.Black;
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            // Copied only after this.Text is assigned, so the label shows that title.
            title.Text = this.Text;
            this.Controls.Add(title);

            timer.Interval = 2000;
            timer.Tick += new System.EventHandler(this.timer_Tick);
            timer.Enabled = true;
        }

        private void timer_Tick(object sender, System.EventArgs e)
        {
            timer.Enabled = false;
            this.Close();
        }
    }
}
