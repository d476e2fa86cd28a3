/*
 * Offers two buttons that capture either a whole monitor or a dragged region and pass the result,
 * as PNG bytes, to the mail card as an image attachment. Either button opens one OpacityForm per
 * monitor through CreateForms, and that overlay's mouse up calls back into GrabScreen or
 * GrabRegion with its monitor index. Both grabs go through CaptureScreen, store the bytes in
 * Content and close this form. formList holds the open overlays, and DeleteForms closes and
 * forgets them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using LandeTra.Models;

namespace LandeTra.Forms {
    public class PrintScreenForm : Form {
        public PrintScreenForm(MailCard mailCard) {
            _mailCard = mailCard;
            InitializeComponent();
            bScreen.Click += GetScreen;
            bRegion.Click += GetRegion;
        }

        public byte[] Content { get; set; }

        [DllImport("GDI32.dll")]
        public static extern bool BitBlt(int hdcDest, int nXDest, int nYDest, int nWidth,
            int nHeight, int hdcSrc, int nXSrc, int nYSrc, int dwRop);

        [DllImport("GDI32.dll")]
        public static extern int CreateCompatibleBitmap(int hdc, int nWidth, int nHeight);

        [DllImport("GDI32.dll")]
        public static extern int CreateCompatibleDC(int hdc);

        [DllImport("GDI32.dll")]
        public static extern bool DeleteDC(int hdc);

        [DllImport("GDI32.dll")]
        public static extern bool DeleteObject(int hObject);

        [DllImport("GDI32.dll", EntryPoint = "CreateDC")]
        private static extern int CreateDC(string lpszDriver, string lpszDevice, string lpszOutput, IntPtr lpInitData);

        [DllImport("GDI32.dll")]
        public static extern int GetDeviceCaps(int hdc, int nIndex);

        [DllImport("GDI32.dll")]
        public static extern int SelectObject(int hdc, int hgdiobj);

        [DllImport("User32.dll")]
        public static extern int GetDesktopWindow();

        [DllImport("User32.dll")]
        public static extern int GetWindowDC(int hWnd);

        [DllImport("User32.dll")]
        public static extern int ReleaseDC(int hWnd, int hDC);

        /// <summary>
        /// screenNumber indexes Screen.AllScreens, in the same order in which CreateForms numbered
        /// the overlays.
        /// </summary>
        public void GrabScreen(int screenNumber) {
            var screens = Screen.AllScreens;
            Content = CaptureScreen(screens[screenNumber].Bounds.X, screens[screenNumber].Bounds.Y,
                screens[screenNumber].Bounds.Width, screens[screenNumber].Bounds.Height);
            _mailCard.AddImageAttachment(Content);
            Close();
        }

        public void GrabRegion(int screenNumber, int xMouse, int yMouse, int newX, int newY) {
            Content = smallscreengrab(screenNumber, xMouse, yMouse, newX, newY);
            _mailCard.AddImageAttachment(Content);
            Close();
        }

        /// <summary>
        /// Corner coordinates are relative to monitor screenNumber; the result is an inclusive
        /// pixel rectangle, e.g. corners (10,5) and (3,20) give x 3, y 5, width 8, height 16.
        /// </summary>
        public byte[] smallscreengrab(int screenNumber, int x, int y, int x1, int y1) {
            // Closes the overlays and hides this form before copying, so that the capture shows
            // the desktop rather than the overlays.
            var screens = Screen.AllScreens;

            for (var i = 0; i < screens.Length; i++) {
                formList[i].Close();
                formList[i].Dispose();
            }

            var startX = Math.Min(x, x1);
            var endX = Math.Max(x, x1);

            var startY = Math.Min(y, y1);
            var endY = Math.Max(y, y1);

            this.Visible = false;
            // Adding the monitor's Bounds origin turns monitor-relative corners into
            // virtual-desktop coordinates, which CaptureScreen expects.
            return CaptureScreen(screens[screenNumber].Bounds.X + startX, screens[screenNumber].Bounds.Y + startY,
                endX - startX + 1, endY - startY + 1);
        }

        /// <summary>
        /// x, y, width and height are virtual-desktop coordinates. The DISPLAY device context spans
        /// all monitors, and a compatible memory bitmap of the requested size receives the pixels.
        /// The bitmap is encoded as PNG, and the GDI handles are released only after the bytes are
        /// taken.
        /// </summary>
        public static byte[] CaptureScreen(int x, int y, int width, int height) {
            int srcHdc = CreateDC("DISPLAY", null, null, IntPtr.Zero);
            int destHdc = CreateCompatibleDC(srcHdc);
            int bitmap = CreateCompatibleBitmap(srcHdc, width, height);

            SelectObject(destHdc, bitmap);

            var bmp = new Bitmap(width, height);

            using (var g = Graphics.FromImage(bmp)) {
                var hDC = g.GetHdc();

                // The Whiteness raster operation ignores the source and fills the destination
                // bitmap with white, so any part of the rectangle that no monitor covers comes out
                // white.
                BitBlt(destHdc, 0, 0, width, height, hDC.ToInt32(), 0, 0, (int)CopyPixelOperation.Whiteness);
                g.ReleaseHdc(hDC);
                g.Dispose();
                bmp.Dispose();
            }

            var screensD = Screen.AllScreens;
            // Each monitor that overlaps the rectangle is clipped to its bounds and copied on its
            // own. Example: a 400×300 request at (1800, 100), over two monitors of 1920×1080 at
            // (0, 0) and (1920, 0), copies 120×300 from the first monitor to destination (0, 0).
            // It copies 280×300 from the second to destination (120, 0).
            for (var i = 0; i < screensD.Length; i++) {
                if (screensD[i].Bounds.X > x + width) {
                    continue;
                }

                if (screensD[i].Bounds.X + screensD[i].Bounds.Width < x) {
                    continue;
                }

                if (screensD[i].Bounds.Y > y + height) {
                    continue;
                }

                if (screensD[i].Bounds.Y + screensD[i].Bounds.Height < y) {
                    continue;
                }

                var left = x < screensD[i].Bounds.X ? screensD[i].Bounds.X : x;
                var right = x + width > screensD[i].Bounds.X + screensD[i].Bounds.Width
                    ? screensD[i].Bounds.X + screensD[i].Bounds.Width
                    : x + width;
                var top = y < screensD[i].Bounds.Y ? screensD[i].Bounds.Y : y;
                var bottom = y + height > screensD[i].Bounds.Y + screensD[i].Bounds.Height
                    ? screensD[i].Bounds.Y + screensD[i].Bounds.Height
                    : y + height;

                // CaptureBlt makes GDI include layered windows in the copy.
                BitBlt(destHdc, left - x, top - y, right - left, bottom - top, srcHdc, left, top,
                    (int)(CopyPixelOperation.SourceCopy | CopyPixelOperation.CaptureBlt));
            }

            var tempImage = Image.FromHbitmap(new IntPtr(bitmap));
            var ms = new MemoryStream();
            tempImage.Save(ms, ImageFormat.Png);
            var result = ms.ToArray();
            ms.Dispose();

            DeleteDC(srcHdc);
            DeleteDC(destHdc);
            DeleteObject(bitmap);
            tempImage.Dispose();

            return result;
        }

        /// <summary>
        /// Overlays now open, one per monitor after CreateForms has run.
        /// </summary>
        private List<Form> formList = new List<Form>();

        /// <summary>
        /// Once the list is cleared, a later CreateForms call no longer matches the monitor count
        /// and builds a new set.
        /// </summary>
        public void DeleteForms() {
            if (formList.Count > 0) {
                foreach (var form in formList) {
                    form.Close();
                }

                formList.Clear();
            }
        }

        private void Exit(object sender, EventArgs e) {
            DeleteForms();
            Close();
        }

        public LandeTra.Models.MailCard _mailCard;

        /// <summary>
        /// Returns early when the list already holds one form per monitor, so repeated clicks do
        /// not stack overlays. Each overlay gets its position in Screen.AllScreens as its monitor
        /// index.
        /// </summary>
        private void CreateForms(GrabType grabType) {
            var screens = Screen.AllScreens;
            if (formList.Count == screens.Length) {
                return;
            }

            screenCount = screens.Length;
            var overlays = new OpacityForm[screenCount];

            var cursorText = "";

            int i = 0;
            foreach (Screen screen in Screen.AllScreens) {
                overlays[i] = new OpacityForm(this, cursorText, screen.Bounds.X, screen.Bounds.Y, screen.Bounds.Width,
                    screen.Bounds.Height, i) { Tag = Guid.NewGuid().ToString() };
                overlays[i].GrabType = grabType;
                overlays[i].Show();
                formList.Add(overlays[i]);
                i++;
            }
        }

        private int screenCount;

        /// <summary>
        /// The screen is grabbed later, when an overlay receives mouse up; this handler only shows
        /// the overlays and closes with DialogResult.OK.
        /// </summary>
        private void GetScreen(object sender, EventArgs e) {
            Visible = false;
            CreateForms(GrabType.Screen);
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        /// <summary>
        /// Leaves this form open; the region grab and the Close call happen when an overlay reports
        /// mouse up.
        /// </summary>
        private void GetRegion(object sender, EventArgs e) {
            CreateForms(GrabType.Region);
        }

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        private System.ComponentModel.IContainer components;

        private void InitializeComponent() {
            bRegion = new System.Windows.Forms.Button();
            bScreen = new System.Windows.Forms.Button();
            SuspendLayout();
            // 
            // bRegion
            // 
            bRegion.Location = new System.Drawing.Point(0, 0);
            bRegion.Name = "bRegion";
            bRegion.Size = new System.Drawing.Size(75, 56);
            bRegion.TabIndex = 0;
            bRegion.Text = "Регион";
            bRegion.UseVisualStyleBackColor = true;
            // 
            // bScreen
            // 
            bScreen.Location = new System.Drawing.Point(81, 0);
            bScreen.Name = "bScreen";
            bScreen.Size = new System.Drawing.Size(75, 56);
            bScreen.TabIndex = 1;
            bScreen.Text = "Экран";
            bScreen.UseVisualStyleBackColor = true;
            // 
            // PrintScreenForm
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            AutoSize = true;
            ClientSize = new System.Drawing.Size(159, 59);
            Controls.Add(bScreen);
            Controls.Add(bRegion);
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "PrintScreenForm";
            ShowIcon = false;
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Сделать снимок";
            TopMost = true;
            ResumeLayout(false);
        }

        private System.Windows.Forms.Button bRegion;
        private System.Windows.Forms.Button bScreen;
    }
}
