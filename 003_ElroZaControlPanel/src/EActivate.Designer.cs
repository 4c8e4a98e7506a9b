namespace ElroZa.ControlPanel {
	public partial class EActivate {
		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.lblSn = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.inpSn1 = new System.Windows.Forms.TextBox();
			this.label3 = new System.Windows.Forms.Label();
			this.inpSn2 = new System.Windows.Forms.TextBox();
			this.label4 = new System.Windows.Forms.Label();
			this.inpSn3 = new System.Windows.Forms.TextBox();
			this.label5 = new System.Windows.Forms.Label();
			this.btnGo = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize) (this.pictureBox1)).BeginInit();
			this.groupBox1.SuspendLayout();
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
			// groupBox1
			// 
			this.groupBox1.Controls.AddRange(new System.Windows.Forms.Control[] {this.lblSn, this.label2, this.inpSn1, this.label3, this.inpSn2, this.label4, this.inpSn3});
			this.groupBox1.Location = new System.Drawing.Point(80, 8);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(304, 96);
			this.groupBox1.TabIndex = 1;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Activation";
			// 
			// lblSn
			// 
			this.lblSn.Location = new System.Drawing.Point(8, 20);
			this.lblSn.Name = "lblSn";
			this.lblSn.Size = new System.Drawing.Size(288, 16);
			this.lblSn.TabIndex = 0;
			this.lblSn.Text = "Engine Serial Number: ";
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(8, 44);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(288, 16);
			this.label2.TabIndex = 1;
			this.label2.Text = "Activation code:";
			// 
			// inpSn1
			// 
			this.inpSn1.Location = new System.Drawing.Point(8, 64);
			this.inpSn1.Name = "inpSn1";
			this.inpSn1.Size = new System.Drawing.Size(40, 20);
			this.inpSn1.TabIndex = 2;
			this.inpSn1.TextChanged += new System.EventHandler(this.inpSn1_TextChanged);
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(52, 66);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(12, 16);
			this.label3.TabIndex = 3;
			this.label3.Text = "-";
			// 
			// inpSn2
			// 
			this.inpSn2.Location = new System.Drawing.Point(68, 64);
			this.inpSn2.Name = "inpSn2";
			this.inpSn2.Size = new System.Drawing.Size(64, 20);
			this.inpSn2.TabIndex = 4;
			this.inpSn2.TextChanged += new System.EventHandler(this.inpSn_TextChanged);
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(136, 66);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(12, 16);
			this.label4.TabIndex = 5;
			this.label4.Text = "-";
			// 
			// inpSn3
			// 
			this.inpSn3.Location = new System.Drawing.Point(152, 64);
			this.inpSn3.Name = "inpSn3";
			this.inpSn3.Size = new System.Drawing.Size(32, 20);
			this.inpSn3.TabIndex = 6;
			this.inpSn3.TextChanged += new System.EventHandler(this.inpSn3_TextChanged);
			// 
			// label5
			// 
			this.label5.Location = new System.Drawing.Point(80, 112);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(200, 32);
			this.label5.TabIndex = 2;
			this.label5.Text = "Enter the code you received for this engine.";
			// 
			// btnGo
			// 
			this.btnGo.Enabled = false;
			this.btnGo.Location = new System.Drawing.Point(288, 112);
			this.btnGo.Name = "btnGo";
			this.btnGo.Size = new System.Drawing.Size(96, 24);
			this.btnGo.TabIndex = 3;
			this.btnGo.Text = "&OK";
			this.btnGo.Click += new System.EventHandler(this.btnGo_Click);
			// 
			// EActivate
			// 
			this.AcceptButton = this.btnGo;
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
			this.ClientSize = new System.Drawing.Size(392, 144);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {this.pictureBox1, this.groupBox1, this.label5, this.btnGo});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "EActivate";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Activate ElroZa Engine";
			((System.ComponentModel.ISupportInitialize) (this.pictureBox1)).EndInit();
			this.groupBox1.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion
	}
}
