using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

namespace CATogetherness.Tests
{
	// Every test that changes the current directory stands in this one class, so no two run at once.
	public class RunTests
	{
		public static readonly Type Program = Type.GetType("CATogetherness.MainClass, CATogetherness");

		public static object Call(string Name, params object[] Args)
		{
			return Program.GetMethod(Name, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, Args);
		}

		// Runs the action in a new temporary folder that holds a folder named "C:", and returns that "C:".
		private static string InTemporaryFolder(Action Run)
		{
			string Folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			string Snapshots = Directory.CreateDirectory(Path.Combine(Folder, "C:")).FullName;
			string Before = Directory.GetCurrentDirectory();
			Directory.SetCurrentDirectory(Folder);
			try {
				Run();
			} finally {
				Directory.SetCurrentDirectory(Before);
			}
			return Snapshots;
		}

		[Fact]
		public void MainSavesElevenSnapshots()
		{
			string Snapshots = InTemporaryFolder(() => Call("Main", new object[] { new string[0] }));

			string[] Expected = Enumerable.Range(0, 11).Select(g => String.Format("CA_Gen_{0}.gif", g * 10)).OrderBy(f => f).ToArray();
			string[] Written = Directory.GetFiles(Snapshots).Select(Path.GetFileName).OrderBy(f => f).ToArray();
			Assert.Equal(Expected, Written);
			foreach (string File in Directory.GetFiles(Snapshots)) {
				using (Image Snapshot = Image.FromFile(File)) {
					Assert.Equal(System.Drawing.Imaging.ImageFormat.Gif, Snapshot.RawFormat);
				}
			}
		}
	}
}
