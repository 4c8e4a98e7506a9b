namespace ElroZa.ControlPanel {
	public partial class About {
		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.Info = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.myLink = new System.Windows.Forms.LinkLabel();
			((System.ComponentModel.ISupportInitialize) (this.pictureBox1)).BeginInit();
			this.SuspendLayout();
			// 
			// pictureBox1
			// 
			this.pictureBox1.Location = new System.Drawing.Point(8, 8);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(64, 64);
			this.pictureBox1.TabIndex = 0;
			this.pictureBox1.TabStop = false;
			// 
			// Info
			// 
			this.Info.Location = new System.Drawing.Point(80, 8);
			this.Info.Name = "Info";
			this.Info.Size = new System.Drawing.Size(304, 72);
			this.Info.TabIndex = 1;
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(80, 88);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(304, 16);
			this.label3.TabIndex = 2;
			this.label3.Text = "Support:";
			// 
			// myLink
			// 
			this.myLink.Location = new System.Drawing.Point(80, 104);
			this.myLink.Name = "myLink";
			this.myLink.Size = new System.Drawing.Size(304, 16);
			this.myLink.TabIndex = 3;
			this.myLink.TabStop = true;
			this.myLink.Text = "http://www.chatvendor.example/support";
			this.myLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.myLink_LinkClicked);
			// 
			// About
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
			this.ClientSize = new System.Drawing.Size(392, 136);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {this.pictureBox1, this.Info, this.label3, this.myLink});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "About";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "About ElroZa";
			((System.ComponentModel.ISupportInitialize) (this.pictureBox1)).EndInit();
			this.ResumeLayout(false);
		}
		#endregion
	}
}
