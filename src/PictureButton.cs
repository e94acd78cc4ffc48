/*
 * A PictureBox that behaves as a button by swapping its image from an ImageList according to
 * state: index 0 normal, 1 pressed, 2 disabled, 3 hovered. Mouse handlers change the image and
 * track whether a left press began on the control. A release that follows such a press raises the
 * Click handler.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace SFCardViewer
{
    public class PictureButton : PictureBox
    {
        public PictureButton()
        {
            MouseUp += new MouseEventHandler(mouse_up);
            MouseLeave += new EventHandler(mouse_leave);
            MouseDown += new MouseEventHandler(mouse_down);
            MouseEnter += new EventHandler(mouse_enter);
        }

        public ImageList ImageList
        {
            get { return image_list; }
            set 
            {
                image_list = value;
                Image = getImage(0);
            }
        }

        private Image getImage(int index)
        {
            if (image_list == null) return null;
            // A missing index gives null. For example, with a two-image list, disabling asks for
            // index 2, gets null, and OnPaint then falls back to index 0.
            if (index < 0 || index >= image_list.Images.Count) return null;
            return image_list.Images[index];
        }

        /// <summary>
        /// This hides Control.Enabled, so the base control keeps receiving mouse events. That is
        /// why each handler checks enable_flag itself.
        /// </summary>
        public new bool Enabled
        {
            get { return enable_flag; }
            set 
            {
                enable_flag = value;
                if (!value)
                    Image = getImage(2);
                else
                    Image = getImage(0);
            }
        }

        private void mouse_enter(object sender, EventArgs e)
        {
            MainForm.ReleaseCapture();
            if (!enable_flag) return;
            Image = getImage(3);
        }

        private void mouse_up(object sender, MouseEventArgs e)
        {
            MainForm.ReleaseCapture();
            if (!enable_flag) return;
            // The flag is set only by a left press and cleared by leave, so Click fires only for a
            // press and release without leaving the control.
            if (mouse_flag)
            {
                Image = getImage(0);
                mouse_flag = false;
                if (click_event != null)
                    click_event(sender, e);
            }
        }

        private void mouse_down(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left) return;
            MainForm.ReleaseCapture();
            if (!enable_flag) return;
            mouse_flag = true;
            Image = getImage(1);
        }

        private void mouse_leave(object sender, EventArgs e)
        {
            MainForm.ReleaseCapture();
            if (!enable_flag) return;
            Image = getImage(0);
            mouse_flag = false;
        }

        /// <summary>
        /// The setter assigns, so it replaces any earlier handler instead of adding one.
        /// </summary>
        public new EventHandler Click
        {
            get { return click_event; }
            set { click_event = value; }
        }

        public FlatStyle FlatStyle
        {
            get { return flat_style; }
            set { flat_style = value; }
        }

        private bool enable_flag = true;
        private FlatStyle flat_style;
        private bool mouse_flag;
        private ImageList image_list;
        private event EventHandler click_event;

        private new Image Image
        {
            get { return base.Image; }
            set { base.Image = value; }
        }

        /// <summary>
        /// This restores the normal image whenever the current one is null before drawing.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            if (Image == null)
                Image = getImage(0);
            base.OnPaint(e);
        }
    }
}
