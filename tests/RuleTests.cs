using System;
using System.IO;
using System.Text;
using System.Threading;
using ElroZa;
using Xunit;

namespace ElroZa.Tests
{
	public class RuleTests
	{
		[Fact]
		public void TimeoutStringsDropExpiredKeepLatestFirstAndReplaceDuplicates()
		{
			TimeoutStringCollection c = new TimeoutStringCollection();
			c.Add(new TimeoutString("Soon", DateTime.Now.AddMilliseconds(200)));
			c.Add(new TimeoutString("late", DateTime.Now.AddHours(2)));
			c.Add(new TimeoutString("mid", DateTime.Now.AddHours(1)));
			c.Add(new TimeoutString("gone", DateTime.Now.AddHours(-1)));
			Assert.Equal(new[] { "late", "mid", "soon" }, Array.ConvertAll(c.ContainedElements, t => t.str));
			Assert.True(c.Match(" SOON "));
			Assert.False(c.Match("gone"));

			c.Add(new TimeoutString("LATE", DateTime.Now.AddMinutes(1)));
			Assert.Equal(new[] { "mid", "late", "soon" }, Array.ConvertAll(c.ContainedElements, t => t.str));

			Thread.Sleep(300);
			Assert.False(c.Match("soon"));
			c.Add(new TimeoutString("new", DateTime.Now.AddHours(3)));
			Assert.Equal(new[] { "new", "mid", "late" }, Array.ConvertAll(c.ContainedElements, t => t.str));
		}

		[Fact]
		public void TimeoutAddressesMatchUnderMask()
		{
			TimeoutInt64Collection c = new TimeoutInt64Collection();
			c.Add(new TimeoutInt64(0x0a000001, DateTime.Now.AddHours(1), 0xffffff00));
			Assert.True(c.Match(0x0a0000ff));
			Assert.False(c.Match(0x0a0001ff));

			c.Add(new TimeoutInt64(0x0a000001, DateTime.Now.AddHours(2)));
			Assert.Equal(2, c.Count);
			c.Add(new TimeoutInt64(0x0a000001, DateTime.Now.AddHours(3)));
			Assert.Equal(2, c.Count);
			c.Remove(0x0a000001, 0xffffff00);
			Assert.False(c.Match(0x0a0000ff));
			Assert.True(c.Match(0x0a000001));
		}

		static CompiledItem[] Compile(string template)
		{
			return new CachedFile("t.shtm", null, DateTime.Now, Encoding.Default.GetBytes(template)).Items;
		}

		[Fact]
		public void TemplatesLinkTheirBlocks()
		{
			CompiledItem[] items = Compile("a<%when(1A)%>b<%whenany(x)%>c<%end%><%else%>d<%end%><%bogus%><%LogonCheck%>");
			Assert.Equal(new[] {
				CompiledItem.ItemType.Plain, CompiledItem.ItemType.When, CompiledItem.ItemType.Plain,
				CompiledItem.ItemType.WhenAny, CompiledItem.ItemType.Plain, CompiledItem.ItemType.End,
				CompiledItem.ItemType.Else, CompiledItem.ItemType.Plain, CompiledItem.ItemType.End,
				CompiledItem.ItemType.LogonCheck }, Array.ConvertAll(items, i => i.Type));
			Assert.Equal(0x1a, items[1].Param);
			Assert.Equal(6, items[1].PointerElse);
			Assert.Equal(8, items[1].PointerEnd);
			Assert.Equal(8, items[6].PointerEnd);
			Assert.Equal(0, items[3].Param);
			Assert.Equal(-1, items[3].PointerElse);
			Assert.Equal(5, items[3].PointerEnd);
			Assert.Equal(1, Compile("<%InsertRoomRadioOps%>")[0].Param);
			Assert.Null(new CachedFile("t.htm", null, DateTime.Now, new byte[] { 65 }).Items);
		}

		[Fact]
		public void FilesServedFromTheRoot()
		{
			string root = Path.Combine(Path.GetTempPath(), "elroza" + Guid.NewGuid().ToString("n"));
			Directory.CreateDirectory(Path.Combine(root, "sub"));
			File.WriteAllText(Path.Combine(root, "index.htm"), "home");
			File.WriteAllText(Path.Combine(root, "sub", "index.html"), "sub");
			File.WriteAllText(Path.Combine(root, "a.txt"), "one");
			string outside = Path.Combine(Path.GetTempPath(), "elroza-outside.txt");
			File.WriteAllText(outside, "secret");
			try
			{
				FileCacheManager fcm = new FileCacheManager();
				fcm.SetRootDir(root + "/");
				Assert.Equal(root, fcm.RootDir);
				Assert.Equal("home", Encoding.Default.GetString(fcm.GetFile("/", DateTime.MinValue).Buffer));
				Assert.Equal("sub", Encoding.Default.GetString(fcm.GetFile("/sub/", DateTime.MinValue).Buffer));
				Assert.False(fcm.GetFile("/../elroza-outside.txt", DateTime.MinValue).Exists);
				Assert.False(fcm.GetFile("/missing.txt", DateTime.MinValue).Exists);

				WebFile f = fcm.GetFile("/a.txt", DateTime.MinValue);
				Assert.Equal("one", Encoding.Default.GetString(f.Buffer));
				Assert.True(fcm.GetFile("/a.txt", f.LastWriteTime).Is304);
				Assert.False(fcm.GetFile("/a.txt", f.LastWriteTime.AddSeconds(-1)).Is304);

				File.WriteAllText(Path.Combine(root, "a.txt"), "two");
				Assert.Equal("one", Encoding.Default.GetString(fcm.GetFile("/a.txt", DateTime.MinValue).Buffer));
				fcm.EnableCache = false;
				Assert.Equal("two", Encoding.Default.GetString(fcm.GetFile("/a.txt", DateTime.MinValue).Buffer));
			}
			finally
			{
				Directory.Delete(root, true);
				File.Delete(outside);
			}
		}
	}
}
