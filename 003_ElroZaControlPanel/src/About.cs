/*
 * Shows an about dialog for the engine. The constructor builds a multi-line description from the
 * controller's family name, version, serial number and client limit, and puts it in the Info
 * label. A null controller gives only a short unreachable notice. Clicking the link label opens
 * its text through the shell.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Text;
using System.Diagnostics;

using ElroZa.Interfaces;

namespace ElroZa.ControlPanel {
	public partial class About : System.Windows.Forms.Form {
		private const string NEWLINE = "\r\n";
		private System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.LinkLabel myLink;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label Info;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public About(ElroZa.Interfaces.IController Engine)
		{
			InitializeComponent();

			StringBuilder builder = new StringBuilder(128);
			builder.Append("ElroZa ");
			if (Engine != null) {
				// An exception from any controller property is swallowed, so the label keeps
				// whatever text was appended before the failure.
				try {
					builder.Append(Engine.FamilyName);
					builder.Append(" Edition ");
					builder.Append(About.NEWLINE);
					builder.Append("Version ");
					builder.Append(Engine.EngineVersion.Major);
					builder.Append(".");
					builder.Append(Engine.EngineVersion.Minor);
					builder.Append(".");
					builder.Append(Engine.EngineVersion.Build);
					builder.Append(About.NEWLINE);
					builder.Append("Engine Serial Number : ");
					builder.Append(Engine.ProductSn);
					builder.Append(About.NEWLINE);
					builder.Append("Max Users Supported: " + Engine.MaxClientsSupported);
					// The not-activated note goes on the same line as the user limit.
					if (!Engine.Activated) {
						builder.Append(" (Engine NOT Activated)");
					}
				}
				catch {}
			}
			else {
				builder.Append(" (Engine Unreachable)");
			}
			Info.Text = builder.ToString();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if (disposing && components != null) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void myLink_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e) {
			// The link's own text is passed to the shell, so it must hold something the shell can
			// open.
			Process.Start(myLink.Text);
		}
	}
}
