/*
 * Wraps a Windows Forms form around a ToastNotifyWindow so callers can pop up a short toast with a
 * title and message. The constructor creates the notifier in InitializeComponent; ShowToast then
 * restyles it, sets the texts and calls Popup on each call.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using norvenor.DesktopApp.ServiceWrapper.Properties;
using ToastNotify;


namespace norvenor.DesktopApp.ServiceWrapper
{
    public class ToastMessageShow : Form
    {   
        public ToastMessageShow()
        {
            // Creates the notifier, so ShowToast works only on a constructed instance.
            InitializeComponent();
        }

        public void ShowToast(ToolTipIcon type, string title, string message)
        {

            // Style settings are reapplied on every call, so each toast looks the same.
            notifier.BodyColor = Color.FromArgb(255, 255, 255);

            notifier.ContentFont = new System.Drawing.Font("Tahoma", 8F);

            notifier.GradientPower = 300;

            notifier.HeaderHeight = 5;

            notifier.Size = new System.Drawing.Size(250, 80);

            notifier.TitleFont = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Bold);

            notifier.TitleText = title;

            notifier.ContentText = message;

            notifier.Delay = 3000;

            notifier.AnimationInterval = 10;

            notifier.AnimationDuration = 500;

            notifier.TitlePadding = new System.Windows.Forms.Padding(5);
            notifier.ContentPadding = new System.Windows.Forms.Padding(5);
            notifier.ImagePadding = new System.Windows.Forms.Padding(5);

            notifier.Image = Resources.My_Cloud__48x48;

            // Runs last so the popup uses this call's title, message and styling.
            notifier.Popup();
        }

        /// <summary>
        /// Frees the components container only when disposing and it exists, then lets Form release
        /// its own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.notifier = new global::ToastNotify.ToastNotifyWindow();
            // 
            // ToastMessageShow
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(284, 261);
            this.Name = "ToastMessageShow";
            this.Text = "ToastMessageShow";
            this.ResumeLayout(false);

        }

        private IContainer components;
        private ToastNotifyWindow notifier;

        #endregion




    }
}
