using System;
using System.Windows.Forms;

namespace ElroZa.ControlPanel {
	/// <summary>
	/// Edits a room's name, external ID and closed state. An ID of -1 makes a new room.
	/// </summary>
	public class RoomEdit : Form {
		private Label label1;
		private Label label2;
		private TextBox inpName;
		private NumericUpDown inpExtID;
		private CheckBox cbClosed;
		private Button btnOK;
		private Button btnCancel;
		private int _id;

		public RoomEdit(int id, int extId, string name, bool isClosed) {
			InitializeComponent();
			_id = id;
			inpName.Text = name;
			inpExtID.Value = extId;
			cbClosed.Checked = isClosed;
		}

		public int ID {
			get {
				return _id;
			}
		}

		public string RoomName {
			get {
				return inpName.Text;
			}
		}

		public int ExtID {
			get {
				return (int) inpExtID.Value;
			}
		}

		public bool IsClosed {
			get {
				return cbClosed.Checked;
			}
		}

		private void InitializeComponent() {
			this.label1 = new Label();
			this.inpName = new TextBox();
			this.label2 = new Label();
			this.inpExtID = new NumericUpDown();
			this.cbClosed = new CheckBox();
			this.btnOK = new Button();
			this.btnCancel = new Button();
			this.label1.Location = new System.Drawing.Point(8, 12);
			this.label1.Size = new System.Drawing.Size(96, 16);
			this.label1.Text = "Room name:";
			this.inpName.Location = new System.Drawing.Point(112, 8);
			this.inpName.Size = new System.Drawing.Size(192, 20);
			this.label2.Location = new System.Drawing.Point(8, 40);
			this.label2.Size = new System.Drawing.Size(96, 16);
			this.label2.Text = "External ID:";
			this.inpExtID.Location = new System.Drawing.Point(112, 36);
			this.inpExtID.Size = new System.Drawing.Size(96, 20);
			this.inpExtID.Minimum = int.MinValue;
			this.inpExtID.Maximum = int.MaxValue;
			this.cbClosed.Location = new System.Drawing.Point(112, 64);
			this.cbClosed.Size = new System.Drawing.Size(192, 20);
			this.cbClosed.Text = "Closed (entry needs a moderator)";
			this.btnOK.DialogResult = DialogResult.OK;
			this.btnOK.Location = new System.Drawing.Point(112, 96);
			this.btnOK.Size = new System.Drawing.Size(88, 24);
			this.btnOK.Text = "&OK";
			this.btnCancel.DialogResult = DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(216, 96);
			this.btnCancel.Size = new System.Drawing.Size(88, 24);
			this.btnCancel.Text = "&Cancel";
			this.AcceptButton = this.btnOK;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(312, 128);
			this.Controls.AddRange(new Control[] {this.label1, this.inpName, this.label2, this.inpExtID, this.cbClosed, this.btnOK, this.btnCancel});
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Room";
		}
	}
}
