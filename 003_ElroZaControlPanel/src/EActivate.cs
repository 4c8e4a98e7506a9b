/*
 * Collects a three-part activation code and enables the Go button only while the parts form a
 * consistent code. Every text change reruns CheckSn, which parses the three fields, enforces
 * minimums on the first two and compares the third with the check value from GetExtCode. Focus
 * moves on after 3 and 6 characters. Go joins the parts with hyphens into ActivationCode, which is
 * null until then, and closes the dialog with OK.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace ElroZa.ControlPanel
{
	public partial class EActivate : System.Windows.Forms.Form
	{
		private System.Windows.Forms.TextBox inpSn1;
		private System.Windows.Forms.TextBox inpSn2;
		private System.Windows.Forms.TextBox inpSn3;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Button btnGo;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Label lblSn;
		private System.Windows.Forms.PictureBox pictureBox1;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		private string _sn = null;

		private EActivate() {
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Appends the serial to the label's designer text rather than replacing it.
		/// </summary>
		public EActivate(string sn) : this() {
			lblSn.Text += sn;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			if( disposing ) {
				if(components != null) components.Dispose();
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Sums the decimal digits of both numbers and keeps the last two digits of the sum, e.g.
		/// 123 and 456789 give 1+2+…+9 = 45.
		/// </summary>
		private int GetExtCode(int sn1, int sn2)
		{
			char[] chars = (sn1.ToString() + sn2.ToString()).ToCharArray();
			int tmp = 0;
			for (int i = 0; i < chars.Length; i ++) {
				tmp += Convert.ToInt32(chars[i].ToString());
			}
			// Equals tmp % 100 here, since CheckSn only calls this with positive numbers.
			tmp = tmp - tmp/100 * 100;
			return tmp;
		}

		private void CheckSn() {
			bool ok = true;
			int sn1 = 0, sn2 = 0, ext = 0;
			try {
				sn1 = Convert.ToInt32(inpSn1.Text);
			}
			catch {
				ok = false;
			}
			try {
				sn2 = Convert.ToInt32(inpSn2.Text);
			}
			catch {
				ok = false;
			}
			try {
				ext = Convert.ToInt32(inpSn3.Text);
			}
			catch {
				ok = false;
			}
			// A failed parse leaves the value at 0, which also fails these minimums.
			if (sn1 < 100 || sn2 < 100000) {
				ok = false;
			}
			if (ok) {
				// The check value is compared only once all three fields parsed.
				if( GetExtCode(sn1, sn2) != ext) {
					ok = false;
				}
			}
			btnGo.Enabled = ok;
		}

		private void inpSn1_TextChanged(object sender, System.EventArgs e) {
			this.CheckSn ();

			if (inpSn1.Text.Length == 3) {
				inpSn2.Focus ();
			}
		}

		private void inpSn_TextChanged(object sender, System.EventArgs e) {
			this.CheckSn ();

			if (inpSn2.Text.Length == 6) {
				inpSn3.Focus ();
			}
		}

		private void inpSn3_TextChanged(object sender, System.EventArgs e) {
			this.CheckSn ();
		}

		private void btnGo_Click(object sender, System.EventArgs e) {
			// Keeps the typed text, not the parsed numbers.
			_sn = inpSn1.Text + "-" + inpSn2.Text + "-" + inpSn3.Text;
			DialogResult = DialogResult.OK;
			Close();
		}

		public string ActivationCode {
			get {
				return _sn;
			}
		}
	}
}
