namespace Oracle.GALDELIX.OpenScript.IEToolBar.Dialogs
{
    partial class ExternalDialogForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this._browser = new ExtendedWebBrowser();
            this.SuspendLayout();
            // 
            // _browser
            // 
            this._browser.Dock = System.Windows.Forms.DockStyle.Fill;
            this._browser.Location = new System.Drawing.Point(0, 0);
            this._browser.MinimumSize = new System.Drawing.Size(20, 20);
            this._browser.Name = "fBrowser";
            this._browser.Size = new System.Drawing.Size(558, 315);
            this._browser.TabIndex = 0;
            this._browser.Navigated += new System.Windows.Forms.WebBrowserNavigatedEventHandler(this.Browser_Navigated);
            this._browser.DocumentCompleted += new System.Windows.Forms.WebBrowserDocumentCompletedEventHandler(this.Browser_DocumentCompleted);
            // 
            // ExternalDialogForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(558, 315);
            this.Controls.Add(this._browser);
            this.Name = "ExternalDialogForm";
            this.Text = "ModalDialogForm";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ExternalDialogForm_FormClosing);
            this.Load += new System.EventHandler(this.ModalDialogForm_Load);
            this.ResumeLayout(false);

        }

        #endregion

        private ExtendedWebBrowser _browser;
    }
}
