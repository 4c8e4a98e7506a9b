using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using ElroZa.ControlPanel;
using ElroZa.Interfaces;
using Xunit;

namespace ElroZa.Tests
{
	/// <summary>
	/// Drives the control panel from inside its own application domain, where Panel.exe is the entry assembly as
	/// when it runs alone: reads its controls and works them on its UI thread.
	/// </summary>
	public class PanelDriver : MarshalByRefObject
	{
		static Form Find(string type)
		{
			Form found = null;
			EngineHost.WaitFor(() =>
			{
				foreach (Form f in Application.OpenForms)
					if (f.GetType().Name == type)
						found = f;
				return found != null;
			});
			return found;
		}

		static object Field(Form f, string name)
		{
			return f.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f);
		}

		public string Text(string form, string control)
		{
			Form f = Find(form);
			return (string)f.Invoke((Func<string>)(() => ((Control)Field(f, control)).Text));
		}

		/// <summary>
		/// A list view's rows, each with its columns joined by '|'.
		/// </summary>
		public string[] Rows(string form, string control)
		{
			Form f = Find(form);
			return (string[])f.Invoke((Func<string[]>)(() =>
			{
				ListView list = (ListView)Field(f, control);
				string[] rows = new string[list.Items.Count];
				for (int i = 0; i < rows.Length; i++)
				{
					string[] cells = new string[list.Items[i].SubItems.Count];
					for (int j = 0; j < cells.Length; j++)
						cells[j] = list.Items[i].SubItems[j].Text;
					rows[i] = string.Join("|", cells);
				}
				return rows;
			}));
		}

		/// <summary>
		/// Types into a text box, sets a number, ticks a check box, or ticks the named item of a checked list.
		/// </summary>
		public void Set(string form, string control, string value)
		{
			Form f = Find(form);
			f.Invoke((MethodInvoker)(() =>
			{
				object c = Field(f, control);
				if (c is NumericUpDown)
					((NumericUpDown)c).Value = Convert.ToDecimal(value);
				else if (c is CheckBox)
					((CheckBox)c).Checked = value == "true";
				else if (c is CheckedListBox)
					for (int i = 0; i < ((CheckedListBox)c).Items.Count; i++)
						if (((CheckedListBox)c).Items[i].ToString() == value)
							((CheckedListBox)c).SetItemChecked(i, true);
				if (c is TextBox)
					((TextBox)c).Text = value;
			}));
		}

		/// <summary>
		/// Calls an event handler of the form, without waiting, since it may open a dialog.
		/// </summary>
		public void Handle(string form, string handler)
		{
			Form f = Find(form);
			MethodInfo m = f.GetType().GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance);
			f.BeginInvoke((MethodInvoker)(() => m.Invoke(f, new object[] { f, EventArgs.Empty })));
		}

		public void Press(string form, string button)
		{
			Form f = Find(form);
			f.BeginInvoke((MethodInvoker)(() => ((Button)Field(f, button)).PerformClick()));
		}

		public void Close(string form)
		{
			Form f = Find(form);
			f.Invoke((MethodInvoker)f.Close);
		}
	}

	[Collection("engine")]
	public class PanelTests
	{
		[Fact]
		public void PanelShowsAndSteersTheEngine()
		{
			using (EngineHost e = new EngineHost())
			{
				e.Controller.SetRedirect(5, "http://127.0.0.1/room");
				e.Members.CreateUser("zed", "pw", 5, 2);
				string bin = AppDomain.CurrentDomain.BaseDirectory;
				string cwd = Environment.CurrentDirectory;
				Environment.CurrentDirectory = e.Dir;
				File.WriteAllText("Panel.exe.config", File.ReadAllText(Path.Combine(bin, "Panel.exe.config")).Replace("3865", e.RemotingPort.ToString())
					.Replace("../../../../002_ElroZa/bin/Debug/net48/Engine.exe", Path.Combine(e.Dir, "Engine.exe")));
				AppDomain domain = AppDomain.CreateDomain("panel", null, AppDomain.CurrentDomain.SetupInformation);
				try
				{
					Thread ui = new Thread(() => domain.ExecuteAssembly(Path.Combine(bin, "Panel.exe"))) { IsBackground = true };
					ui.SetApartmentState(ApartmentState.STA);
					ui.Start();
					PanelDriver p = (PanelDriver)domain.CreateInstanceAndUnwrap(typeof(PanelDriver).Assembly.FullName, typeof(PanelDriver).FullName);

					EngineHost.WaitFor(() => p.Text("MainForm", "inpPort") == e.HttpPort.ToString() && p.Rows("MainForm", "lMembers").Length == 2);
					Assert.Equal(e.Dir + "/webroot", p.Text("MainForm", "inpRoot"));
					Assert.Contains("0|Food & Cuisine|0||-1", p.Rows("MainForm", "lRooms"));
					Assert.Contains("RoomNotSpecified|http://127.0.0.1/room", p.Rows("MainForm", "lRedirect"));
					Assert.Equal(new[] { "Admin", "zed" }, p.Rows("MainForm", "lMembers"));

					p.Handle("MainForm", "tRoom_btnAddNew_Click");
					p.Set("RoomEdit", "inpName", "Panel room");
					p.Set("RoomEdit", "inpExtID", "9");
					p.Set("RoomEdit", "cbClosed", "true");
					p.Press("RoomEdit", "btnOK");
					EngineHost.WaitFor(() => Array.IndexOf(p.Rows("MainForm", "lRooms"), "4|Panel room|0|Yes|9") >= 0);
					Room room = (Room)e.Controller.GetRooms()[4];
					Assert.Equal("Panel room", room.RoomName);
					Assert.True(room.IsClosed);
					Assert.Equal(9, room.ExtID);

					p.Handle("MainForm", "tMem_btnNew_Click");
					p.Set("ProfileEdit", "inpNick", "newbie");
					p.Set("ProfileEdit", "inpPass", "pw2");
					p.Set("ProfileEdit", "inpLevel", "3");
					p.Set("ProfileEdit", "lTicket", "Ban");
					p.Press("ProfileEdit", "btnOK");
					EngineHost.WaitFor(() => p.Rows("MainForm", "lMembers").Length == 3);
					bool ok;
					int ticket, level;
					Assert.True(e.Members.GetUser("newbie", "pw2", out ok, out ticket, out level));
					Assert.True(ok);
					Assert.Equal(887 | (int)TicketOptions.Ban, ticket);
					Assert.Equal(3, level);
					p.Close("MainForm");
				}
				finally
				{
					Environment.CurrentDirectory = cwd;
				}
			}
		}

		[Fact]
		public void ActivationCodeNeedsFittingCheckDigits()
		{
			EActivate dialog = new EActivate("4-0306-02");
			Func<string, object> field = name => typeof(EActivate).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dialog);
			((TextBox)field("inpSn1")).Text = "123";
			((TextBox)field("inpSn2")).Text = "456789";
			((TextBox)field("inpSn3")).Text = "45";
			Assert.True(((Button)field("btnGo")).Enabled);
			((TextBox)field("inpSn3")).Text = "46";
			Assert.False(((Button)field("btnGo")).Enabled);
			dialog.Dispose();
		}
	}
}
