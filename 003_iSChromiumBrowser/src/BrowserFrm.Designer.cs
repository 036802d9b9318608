namespace iSChromiumBrowser
{
	partial class BrowserFrm
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// The browser control itself is built in code (InitializeChromium).
		/// </summary>
		private void InitializeComponent()
		{
			this.SuspendLayout();
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(1024, 768);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Name = "BrowserFrm";
			this.ShowInTaskbar = false;
			this.Text = "iSChromiumBrowser";
			this.ResumeLayout(false);
		}
	}
}
