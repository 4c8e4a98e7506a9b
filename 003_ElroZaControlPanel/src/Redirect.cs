using System;
using System.Windows.Forms;

namespace ElroZa.ControlPanel {
	/// <summary>
	/// Edits the page a denied user's browser is sent to for one reason.
	/// </summary>
	public class Redirect : Form {
		private Label lblReason;
		private TextBox inpUrl;
		private Button btnOK;
		private Button btnCancel;

		public Redirect(string reason, string url) {
			InitializeComponent();
			lblReason.Text += reason;
			inpUrl.Text = url;
		}

		public string NewUrl {
			get {
				return inpUrl.Text;
			}
		}

		private void InitializeComponent() {
			this.lblReason = new Label();
			this.inpUrl = new TextBox();
			this.btnOK = new Button();
			this.btnCancel = new Button();
			this.lblReason.Location = new System.Drawing.Point(8, 12);
			this.lblReason.Size = new System.Drawing.Size(368, 16);
			this.lblReason.Text = "Customized page (URL) for ";
			this.inpUrl.Location = new System.Drawing.Point(8, 36);
			this.inpUrl.Size = new System.Drawing.Size(368, 20);
			this.btnOK.DialogResult = DialogResult.OK;
			this.btnOK.Location = new System.Drawing.Point(184, 68);
			this.btnOK.Size = new System.Drawing.Size(88, 24);
			this.btnOK.Text = "&OK";
			this.btnCancel.DialogResult = DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(288, 68);
			this.btnCancel.Size = new System.Drawing.Size(88, 24);
			this.btnCancel.Text = "&Cancel";
			this.AcceptButton = this.btnOK;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(384, 100);
			this.Controls.AddRange(new Control[] {this.lblReason, this.inpUrl, this.btnOK, this.btnCancel});
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Customized Page";
		}
	}
}
