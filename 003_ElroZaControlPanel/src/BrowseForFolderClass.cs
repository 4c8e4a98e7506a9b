using System;
using System.Windows.Forms;

namespace ElroZa.ControlPanel {
	public class BrowseForFolderClass {
		/// <summary>
		/// The folder the operator chose, or null when the dialog was cancelled.
		/// </summary>
		public string BrowseForFolder(string title) {
			using(FolderBrowserDialog dialog = new FolderBrowserDialog()) {
				dialog.Description = title;
				return DialogResult.OK == dialog.ShowDialog() ? dialog.SelectedPath : null;
			}
		}
	}
}
