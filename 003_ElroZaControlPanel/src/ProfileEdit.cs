using System;
using System.Windows.Forms;
using ElroZa.Interfaces;

namespace ElroZa.ControlPanel {
	/// <summary>
	/// Edits a member's profile; a null nick makes a new one. The ticket's bits show as TicketOptions check
	/// boxes, and bits that no option names are kept as they were.
	/// </summary>
	public class ProfileEdit : Form {
		private Label label1;
		private Label label2;
		private Label label3;
		private TextBox inpNick;
		private TextBox inpPass;
		private CheckBox cbResetPass;
		private NumericUpDown inpLevel;
		private CheckedListBox lTicket;
		private Button btnOK;
		private Button btnCancel;
		private int _otherBits;

		public ProfileEdit(string nick, int level, int ticket) {
			InitializeComponent();
			if(nick != null) {
				inpNick.Text = nick;
				inpNick.ReadOnly = true;
				inpPass.Enabled = false;
			} else {
				cbResetPass.Visible = false;
			}
			inpLevel.Value = level;
			_otherBits = ticket;
			foreach(TicketOptions option in Enum.GetValues(typeof(TicketOptions))) {
				if(option != TicketOptions.None) {
					lTicket.Items.Add(option, (ticket & (int) option) == (int) option);
					_otherBits &= ~(int) option;
				}
			}
		}

		public string Nick {
			get {
				return inpNick.Text;
			}
		}

		public string Password {
			get {
				return inpPass.Text;
			}
		}

		public int Level {
			get {
				return (int) inpLevel.Value;
			}
		}

		public int Ticket {
			get {
				int ticket = _otherBits;
				foreach(TicketOptions option in lTicket.CheckedItems) {
					ticket |= (int) option;
				}
				return ticket;
			}
		}

		public bool ResetPass {
			get {
				return cbResetPass.Checked;
			}
		}

		private void cbResetPass_CheckedChanged(object sender, EventArgs e) {
			inpPass.Enabled = cbResetPass.Checked;
		}

		private void InitializeComponent() {
			this.label1 = new Label();
			this.inpNick = new TextBox();
			this.label2 = new Label();
			this.inpPass = new TextBox();
			this.cbResetPass = new CheckBox();
			this.label3 = new Label();
			this.inpLevel = new NumericUpDown();
			this.lTicket = new CheckedListBox();
			this.btnOK = new Button();
			this.btnCancel = new Button();
			this.label1.Location = new System.Drawing.Point(8, 12);
			this.label1.Size = new System.Drawing.Size(72, 16);
			this.label1.Text = "Nick:";
			this.inpNick.Location = new System.Drawing.Point(88, 8);
			this.inpNick.Size = new System.Drawing.Size(128, 20);
			this.label2.Location = new System.Drawing.Point(8, 40);
			this.label2.Size = new System.Drawing.Size(72, 16);
			this.label2.Text = "Password:";
			this.inpPass.Location = new System.Drawing.Point(88, 36);
			this.inpPass.PasswordChar = '*';
			this.inpPass.Size = new System.Drawing.Size(128, 20);
			this.cbResetPass.Location = new System.Drawing.Point(224, 36);
			this.cbResetPass.Size = new System.Drawing.Size(80, 20);
			this.cbResetPass.Text = "Reset";
			this.cbResetPass.CheckedChanged += new EventHandler(this.cbResetPass_CheckedChanged);
			this.label3.Location = new System.Drawing.Point(8, 68);
			this.label3.Size = new System.Drawing.Size(72, 16);
			this.label3.Text = "Level:";
			this.inpLevel.Location = new System.Drawing.Point(88, 64);
			this.inpLevel.Size = new System.Drawing.Size(72, 20);
			this.inpLevel.Minimum = short.MinValue;
			this.inpLevel.Maximum = short.MaxValue;
			this.lTicket.CheckOnClick = true;
			this.lTicket.Location = new System.Drawing.Point(8, 92);
			this.lTicket.Size = new System.Drawing.Size(296, 180);
			this.btnOK.DialogResult = DialogResult.OK;
			this.btnOK.Location = new System.Drawing.Point(112, 280);
			this.btnOK.Size = new System.Drawing.Size(88, 24);
			this.btnOK.Text = "&OK";
			this.btnCancel.DialogResult = DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(216, 280);
			this.btnCancel.Size = new System.Drawing.Size(88, 24);
			this.btnCancel.Text = "&Cancel";
			this.AcceptButton = this.btnOK;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(312, 312);
			this.Controls.AddRange(new Control[] {this.label1, this.inpNick, this.label2, this.inpPass, this.cbResetPass, this.label3, this.inpLevel, this.lTicket, this.btnOK, this.btnCancel});
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Member Profile";
		}
	}
}
