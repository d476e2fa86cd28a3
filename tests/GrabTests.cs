/*
 * Each test shows PrintScreenForm over the shared MailCard and clicks a button that opens one
 * OpacityForm overlay per screen. It then raises mouse events on the first overlay and reads back
 * the single PNG added to the card, and CaptureScreen is also checked on its own. Parallel runs
 * are off because the tests share Application.OpenForms and the live screen.
 */
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using LandeTra.Forms;
using LandeTra.Models;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LandeTra.Tests {
    public class GrabTests {
        /// <summary>
        /// xUnit creates a new instance for each test, so every test starts with an empty card.
        /// </summary>
        private readonly MailCard mailCard = new MailCard();

        private OpacityForm OpenOverlay(string button) {
            var dialog = new PrintScreenForm(mailCard);
            dialog.Show();
            ((Button)dialog.Controls[button]).PerformClick();
            var overlays = Application.OpenForms.OfType<OpacityForm>().ToList();
            // There is one overlay per screen, and the tests then drive only the first.
            Assert.Equal(Screen.AllScreens.Length, overlays.Count);
            return overlays[0];
        }

        // Raises the overlay's own mouse event, so that the handlers it subscribed run.
        private static void Raise(Control control, string name, int x, int y) {
            // The mouse handlers are protected, so they are found by reflection with their exact
            // MouseEventArgs signature.
            typeof(Control).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance, null,
                new[] { typeof(MouseEventArgs) }, null)
                .Invoke(control, new object[] { new MouseEventArgs(MouseButtons.Left, 1, x, y, 0) });
        }

        private Size GrabbedSize() {
            Assert.Empty(Application.OpenForms.Cast<Form>());
            return new Bitmap(new MemoryStream(Assert.Single(mailCard.ImageAttachments))).Size;
        }

        [Fact]
        public void ScreenGrabPutsThatScreensPngInTheMailCard() {
            var overlay = OpenOverlay("bScreen");
            Raise(overlay, "OnMouseUp", 5, 5);
            Assert.Equal(Screen.AllScreens[overlay.ScreenNumber].Bounds.Size, GrabbedSize());
        }

        [Fact]
        public void RegionGrabPutsTheInclusiveRectangleInTheMailCard() {
            var overlay = OpenOverlay("bRegion");
            Raise(overlay, "OnMouseDown", 30, 40);
            Raise(overlay, "OnMouseMove", 10, 60);
            // label1 follows the pointer and label2 keeps the press point, each written as x / y.
            Assert.Equal("10 / 60", overlay.Controls["label1"].Text);
            Assert.Equal("30 / 40", overlay.Controls["label2"].Text);
            Raise(overlay, "OnMouseUp", 10, 60);
            // From (30,40) to (10,60) the rectangle keeps both corners: 30 - 10 + 1 = 21 wide and
            // 60 - 40 + 1 = 21 high.
            Assert.Equal(new Size(21, 21), GrabbedSize());
        }

        [Fact]
        public void DragUpAndLeftDrawsTheRedFrame() {
            var overlay = OpenOverlay("bRegion");
            var bounds = Screen.AllScreens[overlay.ScreenNumber].Bounds;
            Raise(overlay, "OnMouseDown", 200, 200);
            Raise(overlay, "OnMouseMove", 50, 50);
            var area = new Bitmap(new MemoryStream(
                PrintScreenForm.CaptureScreen(bounds.X + 40, bounds.Y + 40, 170, 170)));
            var red = Enumerable.Range(0, 170 * 170)
                .Count(i => area.GetPixel(i % 170, i / 170).ToArgb() == Color.Red.ToArgb());
            Raise(overlay, "OnMouseUp", 50, 50);
            Assert.True(red > 0);
        }

        [Fact]
        public void CaptureScreenKeepsTheScreenAndIsWhitePastItsEdge() {
            // Grab column 10 lands at right - 40 on the blue form, and column 90 at right + 40,
            // past every screen.
            var right = Screen.AllScreens.Max(screen => screen.Bounds.Right);
            using (var form = new Form {
                FormBorderStyle = FormBorderStyle.None, StartPosition = FormStartPosition.Manual,
                BackColor = Color.Blue, Location = new Point(right - 100, 100), Size = new Size(100, 80)
            }) {
                form.Show();
                Application.DoEvents();
                form.Refresh();
                var image = new Bitmap(new MemoryStream(PrintScreenForm.CaptureScreen(right - 50, 110, 100, 20)));
                Assert.Equal(new Size(100, 20), image.Size);
                Assert.Equal(Color.Blue.ToArgb(), image.GetPixel(10, 10).ToArgb());
                Assert.Equal(Color.White.ToArgb(), image.GetPixel(90, 10).ToArgb());
            }
        }
    }
}
