// Stand-in for the ToastNotify popup library, which no package registry here serves: a small
// Windows Forms toast with the properties the desktop app sets. Popup() shows the title, text and
// image at the lower right of the screen, fading in, and hides it after Delay milliseconds.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace ToastNotify
{
    public class ToastNotifyWindow : Form
    {
        public Color BodyColor { get; set; } = Color.White;
        public Font ContentFont { get; set; } = SystemFonts.DefaultFont;
        public Font TitleFont { get; set; } = SystemFonts.CaptionFont;
        /// <summary>How strongly the header's gradient fades into the body colour, 0 to 1000.</summary>
        public int GradientPower { get; set; } = 300;
        public int HeaderHeight { get; set; } = 5;
        public string TitleText { get; set; } = "";
        public string ContentText { get; set; } = "";
        public Image Image { get; set; }
        public Padding TitlePadding { get; set; }
        public Padding ContentPadding { get; set; }
        public Padding ImagePadding { get; set; }
        /// <summary>Milliseconds the toast stays up after it has faded in.</summary>
        public int Delay { get; set; } = 3000;
        public int AnimationInterval { get; set; } = 10;
        public int AnimationDuration { get; set; } = 500;

        readonly Timer timer = new Timer();
        DateTime started;

        public ToastNotifyWindow()
        {
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            TopMost = true;
            StartPosition = FormStartPosition.Manual;
            DoubleBuffered = true;
            timer.Tick += (sender, e) =>
            {
                var elapsed = (DateTime.Now - started).TotalMilliseconds;
                Opacity = Math.Min(1.0, elapsed / Math.Max(1, AnimationDuration));
                if (elapsed >= AnimationDuration + Delay)
                {
                    timer.Stop();
                    Hide();
                }
            };
        }

        /// <summary>Shows the toast; once it has hidden itself the same window can pop up again.</summary>
        public void Popup()
        {
            var area = Screen.PrimaryScreen.WorkingArea;
            Location = new Point(area.Right - Width, area.Bottom - Height);
            Opacity = 0;
            started = DateTime.Now;
            timer.Interval = Math.Max(1, AnimationInterval);
            Show();
            Invalidate();
            timer.Start();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            var g = e.Graphics;
            g.Clear(BodyColor);
            if (HeaderHeight > 0)
            {
                var fade = Color.FromArgb(Math.Min(255, 255 * GradientPower / 1000), SystemColors.Highlight);
                using (var header = new LinearGradientBrush(new Rectangle(0, 0, Width, HeaderHeight), SystemColors.Highlight, fade, LinearGradientMode.Vertical))
                    g.FillRectangle(header, 0, 0, Width, HeaderHeight);
            }
            var left = 0;
            if (Image != null)
            {
                g.DrawImage(Image, ImagePadding.Left, HeaderHeight + ImagePadding.Top);
                left = Image.Width + ImagePadding.Horizontal;
            }
            var titleTop = HeaderHeight + TitlePadding.Top;
            TextRenderer.DrawText(g, TitleText, TitleFont, new Point(left + TitlePadding.Left, titleTop), SystemColors.ControlText);
            var contentTop = titleTop + TitleFont.Height + TitlePadding.Bottom + ContentPadding.Top;
            var content = new Rectangle(left + ContentPadding.Left, contentTop, Width - left - ContentPadding.Horizontal, Height - contentTop - ContentPadding.Bottom);
            TextRenderer.DrawText(g, ContentText, ContentFont, content, SystemColors.ControlText, TextFormatFlags.WordBreak);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                timer.Dispose();
            base.Dispose(disposing);
        }
    }
}
