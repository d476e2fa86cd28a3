using System;
using System.IO;
using System.Windows.Forms;
using LandeTra.Forms;
using LandeTra.Models;

namespace LandeTra.Example {
    /// <summary>
    /// Plays the mail program's part: shows the dialog with a MailCard and writes the first grabbed
    /// image to the PNG file named by the first argument.
    /// </summary>
    public static class Program {
        [STAThread]
        public static void Main(string[] args) {
            var mailCard = new MailCard();
            new PrintScreenForm(mailCard).Show();

            // The dialog closes before a screen grab, so the loop runs until an image comes or no
            // window of the library is left.
            var timer = new Timer { Interval = 100 };
            timer.Tick += (sender, e) => {
                if (mailCard.ImageAttachments.Count > 0) {
                    File.WriteAllBytes(args[0], mailCard.ImageAttachments[0]);
                    Application.Exit();
                } else if (Application.OpenForms.Count == 0) {
                    Application.Exit();
                }
            };
            timer.Start();
            Application.Run();
        }
    }
}
