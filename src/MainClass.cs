using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Diagnostics;

namespace CATogetherness
{
	class MainClass
	{
		/// <summary>
		/// Seeded with the process id, so runs differ, but a run can be repeated by seeding with
		/// the same value.
		/// </summary>
		private static Random MyRand = new Random(Process.GetCurrentProcess().Id);

		private static string[] Q = new string[2] {
			  "+"		// Red
			, "-"		// Blue
		}; 
		
		/// <summary>
		/// The lattice is S by S; RandomCellWithinDistance uses only the row count for both axes.
		/// </summary>
		private static int S 				= 50; 		// Lattice Side;
		private static int N 				= 25; 		// Neighbourhood radius
		private static double C 			= 0.66; 	// Like/Unlike ratio
		
		// Kawasaki Dynamics
		// LMC is used in order to give a probability to states where the swap 
		// does not lead to a reduction of the local energy
		// How much is the probability that by swapping them, the energy does not change?
		//		i.e. The probability is 1/LMC
		private static int LMC = 1000;
		private static int G 				= 100; 	// number of generations
		
		[STAThread]
		static void Main(string[] args)
		{
			// Initializing the Lattice
			string[][] Lattice;			
			Lattice = new string[S][];
			
			for (int i=0; i < Lattice.Length; i++) {
				Lattice[i] = new string[S];
				for (int j=0; j < Lattice[i].Length; j++) {
					// Values are in [0,0.99), so with C=0.66 about two thirds of the cells get an
					// agent, split evenly between the two states, and the rest stay empty.
					double r = Math.Abs(GetRand()) % 0.99;
					if (r < C) {
						int ri = RandomIndex(Q.Length);
 						Lattice[i][j] = Q[ri];
					} else {
						Lattice[i][j] = String.Empty;
					}
				}
			}

			// Kawasaki Dynamics
			
			// Print out initial state
			PrintLattice(Lattice,0);
			
			// It's important to use a for loop, since the Array will be modified...
			for (int g = 1; g <= G; g++) {
				
				// For each permutation in the Lattice
				for (int k = 0; k < S*S; k++) {

					// Find a random cell with content
					int Row = RandomIndex(S);
					int Col = RandomIndex(S);
					
					// The content of the current cell
					string RandomCellContent = Lattice[Row][Col];
					
					// Has content and it's not surrounded by cells of like content;
					bool UnhappyCell = !RandomCellContent.Equals(String.Empty) && !NeighborsInSameState(ref Lattice,Row,Col);
					
					if (UnhappyCell) {
						
						// Find a random cell within a neighbourhood
						int[] UnhappyCellReference = new int[2] {Row,Col};
						int[] RandomCell = RandomCellWithinDistance(ref Lattice,UnhappyCellReference,N);
						
						// This might fail and return a null value.
						if (RandomCell != null) {
							// What's the content of the random cell?
							string RandomCellNeighbourContent = Lattice[RandomCell[0]][RandomCell[1]];

							// A swap is tried only between cells of different content, and only if
							// the target is also not fully surrounded by like cells.
							if ( (!RandomCellNeighbourContent.Equals(RandomCellContent))
							    && (!NeighborsInSameState(ref Lattice,RandomCell[0],RandomCell[1]))) {
								
								// If the random cell found is empty, make an educated move
								if (RandomCellNeighbourContent.Equals(String.Empty)) {									
									
									// Both cells are equal, So the we can compare the CountOfNeighborsInSameState of one to the other
									int currentLikeNeigh = CountOfNeighborsInSameState(ref Lattice,Row,Col,RandomCellContent);
									// The count at the target still includes the moving agent's
									// own cell when the two are adjacent, so an adjacent move can
									// score one higher than the cell will really get.
									int potentialLikeNeigh = CountOfNeighborsInSameState(ref Lattice,RandomCell[0],RandomCell[1],RandomCellContent);
									
									// If there are more cells of the homogeneous state in the random cell,
									// it means that it is left alone while still making the original cell happier!
									// Standard Kawasaki rule
									int delta = (potentialLikeNeigh - currentLikeNeigh);
									
									// the delta is the difference between the number of like neighbours
									// after and before the swap. So if we have gotten LIKE cells closer together, we'll get
									// a delta >= 0.
									if(delta >= 0) {
										// Swap if delta is non-negative, that means that new state of the system is in lower energy
										// i.e. there's more cell order (cells indifferent to each other are close).
										Lattice[Row][Col] = RandomCellNeighbourContent;
										// Swapping with an empty cell moves the agent and leaves
										// an empty cell behind, so the number of agents of each
										// state never changes.
										Lattice[RandomCell[0]][RandomCell[1]] = RandomCellContent;
									} else if (delta == -1) {
										// We want to allow the system to take risks at times
										// So we'll try and assign a probability to it, i.e. even though the state
										// is not a lower energetic state, we will still want to test it out.
										double testRand = Math.Abs(GetRand()) % 0.99;
										// With LMC=1000, a move that loses one like neighbour is
										// accepted about once in 990 tries, since testRand is
										// below 0.99; larger losses are never accepted.
										if (testRand <= 1.0/LMC) {
											Lattice[Row][Col] = RandomCellNeighbourContent;
											Lattice[RandomCell[0]][RandomCell[1]] = RandomCellContent;
										}
									}
								} else {
									int currentInitialLikeNeigh = CountOfNeighborsInSameState(ref Lattice,Row,Col,RandomCellContent);
									// The counts are taken before the swap, with both cells still
									// holding their own content, so the potential counts can
									// include the swapped partner itself.
									int currentExchLikeNeigh = CountOfNeighborsInSameState(ref Lattice,RandomCell[0],RandomCell[1],RandomCellNeighbourContent);
									
									int potentialExchLikeNeigh = CountOfNeighborsInSameState(ref Lattice,RandomCell[0],RandomCell[1],RandomCellContent);
									int potentialInitialLikeNeigh = CountOfNeighborsInSameState(ref Lattice,Row,Col,RandomCellNeighbourContent);
									
									// Total like neighbours of both cells, before and after the swap
									int currentLikeNeighTotal = currentInitialLikeNeigh + currentExchLikeNeigh;
									// delta is the change in the total like neighbours of both
									// agents; zero is accepted, so swaps that change nothing still
									// happen.
									int potentialLikeNeighTotal = potentialExchLikeNeigh + potentialInitialLikeNeigh;
									
									// Kawasaki Algorithm Core (Delta Energies)
									int delta = potentialLikeNeighTotal - currentLikeNeighTotal;

									if(delta >= 0) {
										// Swap if delta is non-negative, that means that new state of the system is in lower energy
										// i.e. there's more cell order (cells indifferent to each other are close).
										Lattice[Row][Col] = RandomCellNeighbourContent;
										Lattice[RandomCell[0]][RandomCell[1]] = RandomCellContent;
									} else if (delta == -1 || delta == -2) {
										// We want to allow the system to take risks at times
										// So we'll try and assign a probability to it, i.e. even though the state
										// is not a lower energetic state, we will still want to test it out.
										double testRand = Math.Abs(GetRand()) % 0.99;
										// Losses of one or two like neighbours share the same
										// 1/LMC chance; larger losses are rejected.
										if (testRand <= 1.0/LMC) {
											Lattice[Row][Col] = RandomCellNeighbourContent;
											Lattice[RandomCell[0]][RandomCell[1]] = RandomCellContent;
										}
									}										
								}									
							}
						}
					}
				}
				
				// print lattice every tenth generation
				if ((g % 10) == 0) {
					PrintLattice(Lattice,g);
				}
			}			
		}
		
		
		private static double GetRand()
		{
			return MyRand.NextDouble();
		}
		
		// Zero indexed
		private static int RandomIndex(int ArraySize)
		{
			// NextDouble is in [0,1), so truncating ri*S gives 0..S-1, each equally often.
			double ri = Math.Abs(GetRand());
			int randomIndex = (int)(ri*ArraySize);
			return randomIndex;
		}
		
		// Gets a cell from an existing cell and relative coordinates
		private static int[] GetCellReference(ref string[][] Lattice, int[] ExistingCell, int AddRows, int AddCols)
		{
			int MaxRows = Lattice.Length; // max index = maxRows - 1
			// Assumes a non-empty, rectangular lattice; the same width is used for every row.
			int MaxCols = Lattice[0].Length; // max index = maxCols - 1
			
			int ReferenceCellRow = ExistingCell[0] + AddRows;
			int ReferenceCellCol = ExistingCell[1] + AddCols;
			
			// Row ref overlaps
			if (ReferenceCellRow > MaxRows-1) {
				// A single subtraction or addition only handles offsets of at most one lattice
				// length, which holds for the ±1 neighbour offsets used here.
				ReferenceCellRow -= MaxRows;
			}
			else if (ReferenceCellRow < 0)
			{
				ReferenceCellRow = MaxRows - Math.Abs(ReferenceCellRow);
			}
			
			// Col ref overlaps
			if (ReferenceCellCol > MaxCols-1)
			{
				ReferenceCellCol -= MaxCols;
			}
			else if (ReferenceCellCol < 0)
			{
				ReferenceCellCol = MaxCols - Math.Abs(ReferenceCellCol);
			}		
			
			int[] ReturnRef = new int[2]{ReferenceCellRow, ReferenceCellCol};
			return ReturnRef;
		}

		private static bool NeighborsInSameState(ref string[][] Lattice, int Row, int Col)
		{
			string CurrentState = Lattice[Row][Col];

			int Neighbours = CountOfNeighborsInSameState(ref Lattice,Row,Col,CurrentState);
			
			// Only a cell whose eight Moore neighbours all match its own state counts as happy;
			// for an empty cell that means eight empty neighbours.
			if (Neighbours == 8) {
				return true;
			}
			return false;
		}
		
		private static int CountOfNeighborsInSameState(ref string[][] Lattice, int Row, int Col, string State)
		{
			int[] CurrentCellRef = new int[2] {Row, Col};
			
			int CountOfStateNeighbours = 0;
			
			int[] deltas = new int[]{-1,0,1};
			
			foreach (int dRow in deltas) {
				foreach (int dCol in deltas) {
					if (!((dRow == 0)&&(dCol == 0))) {
						int[] CellRef = GetCellReference(ref Lattice,CurrentCellRef,dRow,dCol);
						string NeighbourState = Lattice[CellRef[0]][CellRef[1]];
						if (NeighbourState.Equals(State)) {
							CountOfStateNeighbours++;
						} 
					}
				}
			}
			return CountOfStateNeighbours;
		}
		
		// Gets a random cell within a radius of a given distance
		// Lattice = matrix, Cell = [Row,Col], Distance = integer number.
		private static int[] RandomCellWithinDistance(ref string[][] Lattice, int[] Cell, int Distance)
		{
			int Dimentions = Lattice.Length;
			
			// Number of iterations to find a random cell.
			// We don't want to run an endless loop that would take the machine
			// to its absolute limits in order to find a cell fullfiling
			// the requirements...
			int Cuttof = 1000;
			int Iterations = 0;
			
			while (Iterations < Cuttof) {
				Iterations++;
				
				int RandomRow = RandomIndex(Dimentions);
				int RandomCol = RandomIndex(Dimentions);
	
				// Quadrant Search, find the minimal distance between cells, including the looping distance
				// Row deltas
				int dy = RandomRow - Cell[0];
				// The wrap-around distance is Dimentions minus the direct distance.
				int oy = Dimentions - RandomRow + Cell[0];
				
				// for distances with y = negative... have to be positive
				if (RandomRow < Cell[0])
				{
					dy = Cell[0] - RandomRow;
					oy = Dimentions - Cell[0] + RandomRow;
				}
				
				int RowDistance = Math.Min(dy,oy);
				
				// Col deltas
				int dx = RandomCol - Cell[1];
				int ox = Dimentions - RandomCol + Cell[1];
				
				// for distances with x = negative... have to be positive
				if (RandomCol < Cell[1])
				{
					dx = Cell[1] - RandomCol;
					ox = Dimentions - Cell[1] + RandomCol;
				}
	
				int ColDistance = Math.Min(dx,ox);
	
				// Smallest direction (i.e. row or col) to verify of distance
				int QuadDistance = RowDistance + ColDistance;
				// A zero distance is the cell itself and is rejected; the test is strict, so with
				// N=25 the row plus column distance must be at most 24.
				if ((QuadDistance != 0) && (Distance > QuadDistance))
				{
					int[] RandomCell = new int[2]{RandomRow, RandomCol};
					return RandomCell;
				}
			}
			// After 1000 random picks with no match, null is returned and the caller skips this
			// move.
			return null;
		}
		
		// Print using GDI
		private static void PrintLattice(string[][] Lattice, int GenerationNumber)
		{
			int Dimensions = Lattice.Length;
			
			string Text = "";				
			for (int j=0; j < Lattice[0].Length; j++) 
			{
				if (Lattice[0][j].Equals(String.Empty)) 
				{
					Text += " ";
				}
				else
				{
					Text += Lattice[0][j];
				}
			}	
			
			// The 1x1 bitmap exists only to get a Graphics for measuring the first row, which sets
			// the image width; every row has the same width in a monospaced font.
			Bitmap DummyBMP = new Bitmap(1,1);
 			int BitmapW = 0;
			int BitmapH = 0;
			int RowHeight = 0;

			Font DummyFont = new System.Drawing.Font("Courier New",10,FontStyle.Bold,GraphicsUnit.Pixel);
			Graphics DummyGraphics = Graphics.FromImage(DummyBMP);
				
			// MeasureString leaves trailing spaces out unless told to keep them, and a row may end
			// in empty cells.
			StringFormat MeasureFormat = new StringFormat(StringFormatFlags.MeasureTrailingSpaces);
			SizeF DummySize = DummyGraphics.MeasureString(Text,DummyFont,int.MaxValue,MeasureFormat);
			BitmapW = (int)DummySize.Width;
			RowHeight = (int)(DummyGraphics.MeasureString(Text,DummyFont).Height);
			// Two extra rows hold the generation title and a blank line above the lattice.
			BitmapH = RowHeight*(2+Dimensions);
			DummyBMP = new Bitmap(DummyBMP,new Size(BitmapW,BitmapH));
			
			// Recreate graphics object for this bitmap
			DummyGraphics = Graphics.FromImage(DummyBMP);
			DummyGraphics.Clear(Color.White);
			
			DummyGraphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
			DummyGraphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
			SolidBrush blk = new SolidBrush(Color.FromArgb(102,102,102));
			
			DummyGraphics.DrawString(String.Format("Generation {0}:",GenerationNumber),DummyFont,blk,0,0);
			DummyGraphics.DrawString(" ",DummyFont,blk,0,RowHeight);
			
			for (int i=0; i < Dimensions; i++) 
			{
				string CurrentRow = "";				
				for (int j=0; j < Lattice[i].Length; j++) 
				{
					if (Lattice[i][j].Equals(String.Empty)) 
					{
						CurrentRow += " ";
					}
					else
					{
						CurrentRow += Lattice[i][j];
					}
				}
				
				DummyGraphics.DrawString(CurrentRow,DummyFont,blk,0,2*RowHeight+RowHeight*i);
				
			}
			
			DummyGraphics.Flush();
			
			// Save it!
			string tempPath = String.Format("C:/CA_Gen_{0}.gif",GenerationNumber);
			// The generation number is in the file name, so each snapshot is written to its own
			// file and a later run overwrites earlier ones.
			DummyBMP.Save(tempPath,ImageFormat.Gif);
		}
	}
}
