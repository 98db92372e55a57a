using SolsaVel.Core.Logging;
using System.Diagnostics;
using System.Drawing;
using System.Numerics;

namespace SolsaVel.Core.GarneRio.Post
{
	/// <summary>
	/// Lays a grid over the distinct vertex coordinates, marks each cell inside or outside the
	/// polygon, then searches for the largest axis-aligned rectangle made only of inside cells.
	/// </summary>
	public class FloorPlanRoomCenterCalculator : IFloorPlanRoomCenterCalculator
	{
		/// <summary>
		/// vs is read as a closed polygon, with the last vertex joined to the first. Null or empty
		/// input, a single distinct X or Y, no inside cell, or any exception all give
		/// RectangleF.Empty.
		/// </summary>
		public RectangleF GetCenterPoint(List<Vector2> vs)
		{
			//Timing for debugging
			Stopwatch sw = new Stopwatch();
			sw.Start();

			try
			{
				if (vs == null || !vs.Any())
					return RectangleF.Empty;

				int vertexCount = vs.Count;

				//Extract X and Y coordinates and sort them
				List<float> xs = new(vs.Count);
				List<float> ys = new(vs.Count);

				foreach (var v in vs)
				{
					xs.Add(v.X);
					ys.Add(v.Y);
				}

				// Sorting puts the extremes at both ends and lets the merge below compare
				// neighbours only.
				xs.Sort();
				ys.Sort();

				//Find min/max X and Y for overall bounding box
				float minX = xs[0];
				float maxX = xs[xs.Count - 1];
				float minY = ys[0];
				float maxY = ys[ys.Count - 1];

				//Calculate a scaling factor to ensure a reasonable grid density regardless of measurement size.
				//This normalizes the grid to approximately 1024x1024 units.
				float minDimension = MathF.Min(minX, minY);
				float maxDimension = MathF.Max(maxX, maxY);
				// Neighbouring coordinates closer than this tolerance are merged. For example,
				// values spanning -2 to 6 give 8 / 1048576 ≈ 7.6e-6.
				float scalingFactor = (maxDimension - minDimension) / 1048576.0f;

				//Simplify coordinate space by removing redundancy - Create lists of unique X and Y coordinates
				List<float> uniqueX = new(vertexCount) { xs[0] };
				List<float> uniqueY = new(vertexCount) { ys[0] };

				//Add unique X and Y coordinates, skipping duplicates within small distance
				for (int i = 0; i < vertexCount - 1; i++)
				{
					//Only add X value if not a duplicate (considering scalingFactor tolerance)
					if (xs[i + 1] - xs[i] > scalingFactor)
					{
						// Each value is compared with its sorted predecessor, not the last kept
						// one. A run of steps that are each within the tolerance therefore
						// collapses to its first value, even when the whole run spans more.
						uniqueX.Add(xs[i + 1]);
					}

					//Same check for Y values
					if (ys[i + 1] - ys[i] > scalingFactor)
					{
						uniqueY.Add(ys[i + 1]);
					}
				}

				// Xs and Ys are grid lines. Cell (i, j) spans Xs[i]..Xs[i+1] by Ys[j]..Ys[j+1],
				// giving w × h cells.
				float[] Xs = uniqueX.ToArray();
				float[] Ys = uniqueY.ToArray();

				//Determine grid dimensions (one less than number of lines to get cells)
				int w = Xs.Length - 1;
				int h = Ys.Length - 1;
				// While marking, a cell is 0 when unset, 1 when inside and -1 when outside.
				int[,] b = new int[w, h];

				//Find start points of polygon in the original coordinates
				Vector2 v2 = vs[0];
				int x0 = -1;
				int y0 = -1;
				int x = 0;
				int y = 0;

				//Initialize grid indices by finding where v2 falls in the grid
				while (Xs[x] < v2.X - scalingFactor && x < Xs.Length - 1)
					x++;

				while (Ys[y] < v2.Y - scalingFactor && y < Ys.Length - 1)
					y++;

				//Process each edge of the polygon
				for (int vi = 0; vi < vertexCount; vi++)
				{
					//Get current vertex and next one in clockwise sequence
					Vector2 v2_1 = vs[vi];
					Vector2 v2_2 = vs[(vi + 1) % vertexCount];
					var v2_21 = v2_2 - v2_1;

					//Store current grid indices to track where we started
					x0 = x;
					y0 = y;

					//Determine direction of movement along X axis (+1 or -1)
					int deltaX = v2_21.X >= 0 ? 1 : -1;
					int deltaY = v2_21.Y >= 0 ? 1 : -1;

					//Adjust grid indices to reach end of current edge
					if (deltaX > 0)
					{
						// Forward walks stop at the first line at or past the end coordinate less
						// the merge tolerance, and backward walks at the first line at or before
						// it. Both are clamped to the grid.
						while (Xs[x] < v2_2.X - scalingFactor && x < Xs.Length - 1)
							x++;
					}
					else
					{
						while (Xs[x] > v2_2.X && x > 0)
							x--;
					}

					//Same for Y axis movement
					if (deltaY > 0)
					{
						while (Ys[y] < v2_2.Y - scalingFactor && y < Ys.Length - 1)
							y++;
					}
					else
					{
						while (Ys[y] > v2_2.Y && y > 0)
							y--;
					}

					//Determine range of cells affected by this edge
					int beginX = Math.Min(x0, x);
					int beginY = Math.Min(y0, y);
					int endX = Math.Max(x0, x);
					int endY = Math.Max(y0, y);

					//Calculate normal vector for edge (perpendicular to it)
					var p = new Vector2(-v2_21.Y, v2_21.X);
					//Determine side of p grid sample points should be on. Treat values of zero as being on the "right" by choice.
					int peX = p.X >= 0f ? 0 : 1;
					int peY = p.Y >= 0f ? 0 : 1;

					//Process cells along the edge based on direction
					if (endX - beginX == 0)
					{
						//Vertical line segment - set all cells to inside
						int bx = beginX - peX;

						for (int suby = beginY; suby < endY; suby++)
						{
							// bx is -1 or w when the edge lies on the outer grid line; no such
							// cell exists, so it is skipped.
							if (bx >= b.GetLength(0) || suby >= b.GetLength(1) || bx < 0 || suby < 0)
								continue;

							// Only unset or inside cells are overwritten, so a cell an oblique
							// edge marked outside stays outside.
							if (b[bx, suby] >= 0)
							{
								b[bx, suby] = 1;   //Mark as inside
							}
						}
					}
					else if (endY - beginY == 0)
					{
						//Horizontal line segment - set all cells to inside
						int by = beginY - peY;

						for (int subx = beginX; subx < endX; subx++)
						{
							if (subx >= b.GetLength(0) || by >= b.GetLength(1) || subx < 0 || by < 0)
								continue;

							if (b[subx, by] >= 0)
							{
								b[subx, by] = 1;   //Mark as inside
							}
						}
					}
					else
					{
						//Non-axis-aligned segment - process each affected cell
						for (int suby = beginY; suby < endY; suby++)
						{
							for (int subx = beginX; subx < endX; subx++)
							{
								if (subx >= b.GetLength(0) || suby >= b.GetLength(1) || subx < 0 || suby < 0)
									continue;

								if (b[subx, suby] >= 0)
								{
									//Create vector from grid sample point with normal offset
									var v2_3 = new Vector2(Xs[subx + peX], Ys[suby + peY]);
									var v2_2_v2_1 = v2_3 - v2_1;

									//Dot product determines if point is inside polygon 
									//positive = inside, negative = outside
									float dot = Vector2.Dot(v2_2_v2_1, p);

									// Unlike the axis-aligned cases, this can turn an inside cell
									// outside. A dot of exactly 0 counts as inside.
									b[subx, suby] = dot < 0 ? -1 : 1;
								}
							}
						}
					}
				}

				//Second pass: Fill in rows and columns that weren't explicitly marked
				//This ensures cells along the top/bottom and left/right of grid are properly classified
				for (int suby = 0; suby < h; suby++)
				{
					for (int subx = 0; subx < w; subx++)
					{
						if (subx >= b.GetLength(0) || suby >= b.GetLength(1)
							|| subx < 0 || suby < 0) continue;

						if (b[subx, suby] != 0)
							break;
						else
							b[subx, suby] = -1;  //Mark as outside (uninitialized)
					}

					//Fill from right side of row
					for (int subx = w - 1; subx >= 0; subx--)
					{
						if (subx >= b.GetLength(0) || suby >= b.GetLength(1)
							|| subx < 0 || suby < 0) continue;

						if (b[subx, suby] != 0)
							break;
						else
							b[subx, suby] = -1;
					}
				}

				//Repeat for columns (swap X/Y loops)
				for (int subx = 0; subx < w; subx++)
				{
					for (int suby = 0; suby < h; suby++)
					{
						if (subx >= b.GetLength(0) || suby >= b.GetLength(1)
							|| subx < 0 || suby < 0) continue;

						if (b[subx, suby] != 0)
							break;
						else
							b[subx, suby] = -1;
					}

					//Fill from bottom of column
					for (int suby = h - 1; suby >= 0; suby--)
					{
						if (subx >= b.GetLength(0) || suby >= b.GetLength(1)
							|| subx < 0 || suby < 0) continue;

						if (b[subx, suby] != 0)
							break;
						else
							b[subx, suby] = -1;
					}
				}

				//Third pass: Convert from "outside/inside" to binary mask
				for (int suby = 0; suby < h; suby++)
				{
					// After this pass, b holds only 0 (outside) and 1 (inside).
					for (int subx = 0; subx < w; subx++)
					{
						if (subx >= b.GetLength(0) || suby >= b.GetLength(1)
							|| subx < 0 || suby < 0) continue;

						//Cells marked -1 (outside) become 0, others become 1 (inside)
						b[subx, suby] = b[subx, suby] < 0 ? 0 : 1;
					}
				}

				//Fourth pass: Count consecutive inside cells for each cell
				int[,] r = new int[w, h];    //Horizontal run lengths
				int[,] d = new int[w, h];    //Vertical run lengths

				//Horizontal run length of inside cells
				for (int suby = 0; suby < h; suby++)
				{
					int n = 0;  //Counter for consecutive occupied cells in row

					for (int subx = w - 1; subx >= 0; subx--)
					{
						if (subx >= b.GetLength(0) || suby >= b.GetLength(1) ||
							subx < 0 || suby < 0)
							continue;

						if (b[subx, suby] > 0)
							n++;   //Increment count if cell is occupied
						else
							n = 0; //Reset counter when encountering unoccupied space

						r[subx, suby] = n;
					}
				}

				//Vertical run length of inside cells
				for (int subx = 0; subx < w; subx++)
				{
					int n = 0; //Counter for consecutive occupied cells in column

					for (int suby = h - 1; suby >= 0; suby--)
					{
						if (subx >= b.GetLength(0) || suby >= b.GetLength(1) ||
							subx < 0 || suby < 0)
							continue;

						if (b[subx, suby] > 0)
							n++;
						else
							n = 0;

						d[subx, suby] = n;
					}
				}

				//Calculate horizontal extent - cumulative width of consecutive inside cells
				float[,] l = new float[w, h];

				// l[x, y] is the width, in input units, of the inside run from cell x rightward.
				// For example, Xs 0, 2, 5, 6 with all three cells inside give 6, 4, 1.
				for (int suby = 0; suby < h; suby++)
				{
					float x2 = 0f;  //Cumulative width

					for (int subx = w - 1; subx >= 0; subx--)
					{
						if (subx >= b.GetLength(0) || suby >= b.GetLength(1) ||
							subx < 0 || suby < 0)
							continue;

						//If cell is outside, reset the cumulative width
						//If inside, add the width of this cell to it
						x2 = b[subx, suby] <= 0 ? 0f : x2 + Xs[subx + 1] - Xs[subx];
						l[subx, suby] = x2;
					}
				}

				//Calculate vertical extent - cumulative height of consecutive inside cells
				float[,] u = new float[w, h];

				// u[x, y] is the matching height of the inside run from cell y toward larger Y.
				for (int subx = 0; subx < w; subx++)
				{
					float y2 = 0f;  //Cumulative height

					for (int suby = h - 1; suby >= 0; suby--)
					{
						if (subx >= b.GetLength(0) || suby >= b.GetLength(1) ||
							subx < 0 || suby < 0)
							continue;

						//If cell is outside, reset the cumulative height
						//If inside, add the height of this cell to it
						y2 = b[subx, suby] <= 0 ? 0f : y2 + Ys[suby + 1] - Ys[suby];
						u[subx, suby] = y2;
					}
				}

				//Search for largest possible rectangle inside the polygon
				float maxArea = 0f;

				List<float> widths = new();
				List<float> heights = new();
				Vector2 maxArea_pos = Vector2.Zero;
				Vector2 maxArea_size = Vector2.Zero;

				//For each starting cell
				for (int suby = 0; suby < h; suby++)
				{
					// Each inside cell is tried as the min-X, min-Y corner of a rectangle growing
					// toward larger X and Y.
					for (int subx = 0; subx < w; subx++)
					{
						//Only proceed if this cell is inside
						int c = b[subx, suby];

						if (c == 0) continue;   //Skip cells outside

						//Look for maximum width starting at (subx,suby)
						float widthRemaining = l[subx, suby];
						// l × u bounds every rectangle starting at this cell, so cells whose bound
						// is below the best area so far are skipped.
						float heightRemaining = u[subx, suby];

						//Skip if current rectangle is already smaller than best found so far
						if (widthRemaining * heightRemaining < maxArea)
							continue;

						// widths collects the shrinking widths met while extending upward one row
						// at a time. A row adds an entry only when its run is narrower.
						widths.Clear();
						widths.Add(widthRemaining);  //Initial width of inside space to right

						//Expand upward to find tallest rectangle with this X-width
						for (int suby2 = suby + 1; suby2 < h; suby2++)
						{
							if (subx >= b.GetLength(0) || suby2 >= b.GetLength(1) ||
								subx < 0 || suby2 < 0)
								continue;

							if (b[subx, suby2] == 0) break;  //Stop at first cell outside

							float cw = l[subx, suby2];

							//If this row has smaller width than previous ones,
							//it gives a new candidate width
							if (!(cw < widthRemaining)) continue;

							widthRemaining = cw;
							widths.Add(widthRemaining);
						}

						//Collect candidate heights starting at this position
						heights.Clear();
						// heights does the same for columns extended rightward.
						heights.Add(heightRemaining);

						//Expand rightward to find widest rectangle with this Y-height
						for (int subx2 = subx + 1; subx2 < w; subx2++)
						{
							if (subx2 >= b.GetLength(0) || suby >= b.GetLength(1) ||
								subx2 < 0 || suby < 0)
								continue;

							if (b[subx2, suby] == 0) break; //Stop at first cell outside

							float ch = u[subx2, suby];

							//If this column is shorter than previous ones,
							//it gives a new candidate height
							if (!(ch < heightRemaining)) continue;

							heightRemaining = ch;
							heights.Add(heightRemaining);
						}

						//Find the best (largest) rectangle from this starting point
						heights.Reverse();  //Process smaller heights first

						//For each possible height, find maximum width that creates largest area
						for (int index = 0; index < widths.Count; index++)
						{
							// After the reversal, index i pairs the widest remaining width with
							// the smallest height. For example, widths [6, 2] and heights [4, 1]
							// give candidates 6 × 1 and 2 × 4.
							float width = widths[index];
							float height = heights[index];

							float newArea = width * height;

							// Only strictly larger areas replace the best, so on a tie the first
							// rectangle found (lowest row, then lowest column) is kept.
							if (!(newArea > maxArea)) continue;

							maxArea = newArea;
							// The position is the lower corner of the start cell. If no inside
							// cell exists, it stays at the origin with zero size.
							maxArea_pos = new Vector2(Xs[subx], Ys[suby]);
							maxArea_size = new Vector2(width, height);
						}
					}
				}

				//Convert final rectangle back to floating point coordinates
				return RectangleF.FromLTRB(maxArea_pos.X,
					maxArea_pos.Y,
					maxArea_pos.X + maxArea_size.X,
					maxArea_pos.Y + maxArea_size.Y);
			}
			catch (Exception ex)
			{
				// Any exception is logged and mapped to Empty, the same result as empty input.
				Logger.Singleton.Error("FloorPlanRoomCenterCalculator", $"Error calculating room center -> {ex.Message}");
				Logger.Singleton.LogSilentException(ex);
				return RectangleF.Empty;
			}
			finally
			{
				// This runs on every exit, including the early return and the failure path.
				sw.Stop();
				Logger.Singleton.Info("FloorPlanRoomCenterCalculator", $"Center of Floor found in {sw.ElapsedMilliseconds}ms ({sw.ElapsedTicks} ticks)");
			}
		}
	}
}
