/*
 * Tests private static methods of the CATogetherness program through reflection. Call finds each
 * method by name and invokes it. InTemporaryFolder runs code with a scratch folder as the current
 * directory and returns its "C:" subfolder, where the tests expect the GIF snapshots to land. The
 * tests check Main's eleven snapshots, how evenly RandomIndex spreads its picks, snapshot width
 * when trailing cells are empty, and edge wrapping in RandomCellWithinDistance.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

namespace CATogetherness.Tests
{
	// Every test stands in this one class, so no two run at once: they change the current directory
	// and share the program's random generator.
	public class MainClassTests
	{
		private static readonly Type Program = Type.GetType("CATogetherness.MainClass, CATogetherness");

		private static object Call(string Name, params object[] Args)
		{
			// Only non-public static methods are searched, so each name must match exactly one
			// such method; an exception thrown inside it surfaces wrapped in
			// TargetInvocationException.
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
				// Restoring in finally keeps a failing action from leaving later tests in the
				// scratch folder.
				Directory.SetCurrentDirectory(Before);
			}
			return Snapshots;
		}

		[Fact]
		public void MainSavesElevenSnapshots()
		{
			// The string array is wrapped in an object array so Main receives it as its single
			// argument instead of having it spread as params.
			string Snapshots = InTemporaryFolder(() => Call("Main", new object[] { new string[0] }));

			// Generations 0, 10, …, 100 give eleven names, such as CA_Gen_0.gif and
			// CA_Gen_100.gif.
			string[] Expected = Enumerable.Range(0, 11).Select(g => String.Format("CA_Gen_{0}.gif", g * 10)).OrderBy(f => f).ToArray();
			string[] Written = Directory.GetFiles(Snapshots).Select(Path.GetFileName).OrderBy(f => f).ToArray();
			Assert.Equal(Expected, Written);
			foreach (string File in Directory.GetFiles(Snapshots)) {
				using (Image Snapshot = Image.FromFile(File)) {
					Assert.Equal(System.Drawing.Imaging.ImageFormat.Gif, Snapshot.RawFormat);
				}
			}
		}

		[Fact]
		public void RandomIndexPicksEveryIndexAboutEquallyOften()
		{
			int[] Counts = new int[50];
			for (int k = 0; k < 5000; k++) {
				Counts[(int)Call("RandomIndex", 50)]++;
			}
			// About 100 picks each; the first and last index are the cells on the lattice's edge.
			Assert.All(Counts, c => Assert.InRange(c, 50, 150));
		}

		[Fact]
		public void SnapshotWidthKeepsTrailingEmptyCells()
		{
			string[][] Full = { new[] { "+", "-", "+", "-" }, new[] { "-", "+", "-", "+" } };
			// Only the first row's last two cells are empty, so the second row still spans four
			// cells.
			string[][] EndsEmpty = { new[] { "+", "-", "", "" }, new[] { "-", "+", "-", "+" } };
			string Snapshots = InTemporaryFolder(() => {
				Call("PrintLattice", Full, 1);
				Call("PrintLattice", EndsEmpty, 2);
			});

			using (Image FullImage = Image.FromFile(Path.Combine(Snapshots, "CA_Gen_1.gif")))
			using (Image EndsEmptyImage = Image.FromFile(Path.Combine(Snapshots, "CA_Gen_2.gif"))) {
				Assert.Equal(FullImage.Width, EndsEmptyImage.Width);
			}
		}

		[Fact]
		public void RandomCellWithinDistanceWrapsAroundTheEdge()
		{
			string[][] Lattice = Enumerable.Range(0, 5).Select(i => new string[5]).ToArray();
			int[] Cell = { 0, 0 };

			// From corner (0,0) of a 5×5 lattice with distance 2, only the four orthogonal
			// neighbours are expected, and two of them wrap to index 4.
			var Picked = Enumerable.Range(0, 300).Select(i => (int[])Call("RandomCellWithinDistance", Lattice, Cell, 2)).ToList();
			string[] Neighbours = { "0,1", "1,0", "0,4", "4,0" };
			Assert.All(Picked, c => Assert.Contains(c[0] + "," + c[1], Neighbours));
			Assert.Contains(Picked, c => c[0] == 4 && c[1] == 0);
			Assert.Contains(Picked, c => c[0] == 0 && c[1] == 4);

			Assert.Null(Call("RandomCellWithinDistance", Lattice, Cell, 1));
		}
	}
}
