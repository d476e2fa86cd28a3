/*
 * Shows a borderless, 60%-opaque overlay over one monitor and turns a click or drag on it into a
 * capture request sent to the owning PrintScreenForm. Mouse down records the start point, mouse
 * move repaints and draws a red frame to the cursor, and mouse up hides the overlay and asks the
 * owner to grab either the whole monitor or the dragged region, depending on GrabType. A second
 * mouse-up handler then asks the owner to close every overlay.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace LandeTra.Forms {
    public class OpacityForm : Form {
        public OpacityForm() {
            InitializeComponent();
        }

        /// <summary>
        /// screenNumber is the monitor's index in Screen.AllScreens, which the owner uses when
        /// grabbing. xstart, ystart, width and height are that monitor's bounds, so client
        /// coordinates on this form match positions on the monitor.
        /// </summary>
        public OpacityForm(PrintScreenForm printScreenForm, string cursorText, int xstart, int ystart, int width,
            int height, int screenNumber) {
            SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer
                     | ControlStyles.OptimizedDoubleBuffer, true);
            InitializeComponent();
            DoubleBuffered = true;
            MainForm = printScreenForm;
            WindowState = FormWindowState.Maximized;
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ShowInTaskbar = false;
            ClientSize = new Size(width, height);
            ScreenNumber = screenNumber;
            ControlBox = false;
            CursorText = cursorText;
            FormBorderStyle = FormBorderStyle.None;
            Name = "Child Form";
            Opacity = 0.6;
            StartPosition = FormStartPosition.Manual;
            Location = new Point(xstart, ystart);
            // InitializeComponent already attached OpacityForm_MouseUp, and handlers run in the
            // order they were added, so the grab runs before the owner closes the overlays.
            MouseUp += DeleteForms;
            MouseDown += OnMouseDown;
            MouseMove += OnMouseMove;
        }

        public string CursorText { get; set; }
        public PrintScreenForm MainForm { get; set; }
        public int ScreenNumber { get; set; }
        public GrabType GrabType { get; set; }

        /// <summary>
        /// The start point comes from OnMouseDown and the end point is the release position. Both
        /// are client coordinates measured from the monitor's top-left corner.
        /// </summary>
        private void OpacityForm_MouseUp(object sender, MouseEventArgs e) {
            mouseLeftDown = 0;
            Visible = false;

            if (GrabType == GrabType.Screen) {
                MainForm.GrabScreen(ScreenNumber);
            }

            if (GrabType == GrabType.Region) {
                MainForm.GrabRegion(ScreenNumber, xMouse, yMouse, e.X, e.Y);
            }
        }

        private void OnMouseDown(object sender, MouseEventArgs e) {
            if (e.Button == MouseButtons.Left) {
                mouseLeftDown = 1;
                xMouse = e.X;
                yMouse = e.Y;
                label2.Text = string.Format("{0} / {1}", xMouse.ToString(), yMouse.ToString());
            }
        }

        /// <summary>
        /// Refresh on every move repaints the form and wipes the frame drawn on the previous move,
        /// because frames are drawn straight onto the window and not in a Paint handler.
        /// </summary>
        private void OnMouseMove(object sender, MouseEventArgs e) {
            Refresh();
            if (mouseLeftDown == 1) {
                // For a drag from (100, 80) to (40, 120), the frame sits at (40, 80) with width 60
                // and height 40.
                newX = e.X;
                newY = e.Y;

                var g = CreateGraphics();
                var pen = new Pen(Color.Red, 5);
                // Built from the smaller corner, so a drag up or left of the start point draws too.
                var frame = new Rectangle(Math.Min(xMouse, newX), Math.Min(yMouse, newY),
                    Math.Abs(newX - xMouse), Math.Abs(newY - yMouse));
                g.DrawRectangle(pen, frame);
                g.Dispose();
                pen.Dispose();
                label1.Text = string.Format("{0} / {1}", e.X, e.Y);
            }
        }

        private void DeleteForms(object sender, EventArgs e) {
            MainForm.DeleteForms();
        }

        private int xMouse;
        private int yMouse;
        private int newX;
        private int newY;
        /// <summary>
        /// Holds 1 from a left-button press until mouse up, and 0 otherwise; a frame is drawn on
        /// mouse move only while it is 1.
        /// </summary>
        private int mouseLeftDown;

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            label1 = new System.Windows.Forms.Label();
            label2 = new System.Windows.Forms.Label();
            SuspendLayout();
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new System.Drawing.Point(13, 13);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(35, 13);
            label1.TabIndex = 0;
            label1.Text = "label1";
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Location = new System.Drawing.Point(12, 43);
            label2.Name = "label2";
            label2.Size = new System.Drawing.Size(35, 13);
            label2.TabIndex = 1;
            label2.Text = "label2";
            // 
            // OpacityForm
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(860, 372);
            Controls.Add(label2);
            Controls.Add(label1);
            Name = "OpacityForm";
            Text = "OpacityForm";
            MouseUp += OpacityForm_MouseUp;
            ResumeLayout(false);
            PerformLayout();
        }

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
    }
}
