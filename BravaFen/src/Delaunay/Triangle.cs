using System;
using System.Linq;
using System.Numerics;

namespace BravaFen.Delaunay
{
	/// <summary>
	/// Each triangle keeps its vertices counter-clockwise in the XY plane, registers itself with
	/// each vertex's Triangles set, and caches its circumcircle, centroid, normal and Z range at
	/// construction.
	/// </summary>
	public class Triangle
	{
		static int sBaseId = 0;

		private Edge[] edges = null;

		/// <summary>
		/// Z component maximum , for stats 
		/// </summary>
		private float maxZ;
		private float minZ;

		/// <summary>
		/// Ids come from a static counter that is not thread-safe, so triangles built concurrently
		/// may share an id.
		/// </summary>
		private readonly int id = sBaseId++;

		Vertex[] vertices = new Vertex[3];

		internal Vector2[] internalPoints;

		private Vertex circumcentre;

		private float circumradiusSquared;

		private bool backFace;

		private float shading;

		private bool superGeometry;

		private float cachedArea;

		private int groupIndex;

		internal TriangleState state;
		private string tags;

		internal int Id => id;

		public Vertex[] Vertices
		{
			get { return vertices; }
			internal set { vertices = value; }
		}

		/// <exception cref="ArgumentException"></exception>
		internal Triangle(Vertex a, Vertex b, Vertex c)
		{
			// Uses the Vertex == operator, so two real points within 1e-05 of each other count as
			// the same and are rejected here.
			if (a == b || a == c || b == c)
				throw new ArgumentException("Not a valid Triangle");

			SuperGeometry = (a.IsFlat | b.IsFlat | c.IsFlat);
			state = TriangleState.Processing;

			// Swapping b and c turns a clockwise order into counter-clockwise, which the edge
			// order and IndexOfVertex arithmetic rely on.
			if (!IsCCW(a, b, c))
			{
				Vertices[0] = a;
				Vertices[1] = c; // Repositioned
				Vertices[2] = b; // Repositioned
			}
			else
			{
				Vertices[0] = a;
				Vertices[1] = b;
				Vertices[2] = c;
			}
			// Registration happens before the circumcircle is computed, so if that throws on
			// collinear points the vertices still hold this triangle.
			Vertices[0].Triangles.Add(this);
			Vertices[1].Triangles.Add(this);
			Vertices[2].Triangles.Add(this);

			(Circumcentre, CircumradiusSquared) = FindSmallestEnclosingCircle(Vertices);

			CentrePoint = new Vertex(Vector3.Zero);
			NormalPoint = new Vertex(Vector3.Zero);
			// some basic maths to find the sector centre ( the centre of the triangle )
			CentrePoint.XYZ = (Vertices[0].XYZ + Vertices[1].XYZ + Vertices[2].XYZ) / 3f;

			// cross product for normal of surface 
			var AB = Vertices[0].XYZ - Vertices[1].XYZ;
			var BC = Vertices[1].XYZ - Vertices[2].XYZ;
			Normal = Vector3.Cross(AB, BC);
			Normal = Vector3.Normalize(Normal);
			// Scaling the unit normal to length 0.1 places NormalPoint just off the centroid.
			Normal = Normal * 0.1f; // 10% of a mm has the full depth 
			NormalPoint = new Vertex(CentrePoint.XYZ + Normal);

			UpdateMinMaxZ();
			CachedArea = float.NaN;
		}

		/// <summary>
		/// Must be called again after any vertex Z changes, since MinZ and MaxZ are only set here
		/// and in the constructor.
		/// </summary>
		public void UpdateMinMaxZ()
		{
			float min = float.MaxValue;
			float max = float.MinValue;
			foreach (var vertex in Vertices)
			{
				min = Math.Min(min, vertex.XYZ.Z);
				max = Math.Max(max, vertex.XYZ.Z);
			}
			MinZ = min;
			MaxZ = max;
		}

		public Vertex CentrePoint { get; internal set; }

		public Vertex NormalPoint { get; internal set; }

		public Vector3 Normal { get; internal set; }

		public Vector2[] InternalPoints
		{
			get
			{
				if (internalPoints == null)
					internalPoints = ComputeInternalPoints();
				return internalPoints;
			}
			internal set { internalPoints = value; }
		}


		internal Edge[] Edges
		{
			get => edges;
			set => edges = value;
		}

		public void CreateEdgesAsRequired()
		{
			if (Edges == null)
			{
				Edges = new Edge[3];
				// Edge i runs from vertex i to vertex i+1, so FindEdgeCrossing can map an index
				// sum to an edge: 0+1=1 gives edge 0, 1+2=3 gives edge 1, 0+2=2 gives edge 2.
				Edges[0] = new Edge(Vertices[0], Vertices[1], id);
				Edges[1] = new Edge(Vertices[1], Vertices[2], id);
				Edges[2] = new Edge(Vertices[2], Vertices[0], id);
			}
		}

		internal Vertex Circumcentre
		{
			get => circumcentre;
			set => circumcentre = value;
		}

		internal float CircumradiusSquared
		{
			get => circumradiusSquared;
			set => circumradiusSquared = value;
		}

		public bool BackFace
		{
			get => backFace;
			set => backFace = value;
		}

		public float Shading
		{
			get => shading;
			set => shading = value;
		}

		/// <summary>
		/// Z component maximum , for stats 
		/// </summary>
		public float MaxZ
		{
			get { return maxZ; }
			internal set { maxZ = value; }
		}
		/// <summary>
		/// Z component minimum , for stats 
		/// </summary>
		public float MinZ
		{
			get { return minZ; }
			internal set { minZ = value; }
		}

		public bool SuperGeometry
		{
			get => superGeometry;
			set => superGeometry = value;
		}

		public string Tags
		{
			get => tags;
			set => tags = value;
		}

		internal float CachedArea
		{
			get => cachedArea;
			set => cachedArea = value;
		}

		internal int GroupIndex
		{
			get => groupIndex;
			set => groupIndex = value;
		}

		/// <summary>
		/// Returns the first other triangle touching both vertices, or null if either vertex is
		/// null or no such triangle exists.
		/// </summary>
		public Triangle FindNeighbour(Vertex v1, Vertex v2)
		{
			Triangle neighbour = null;
			if (v1 != null)
				if (v2 != null)
				{
					foreach (var t in v1.Triangles)
						if (t != this)
							if (v2.Triangles.Contains(t))
							{
								neighbour = t;
								break;
							}
				}
			return neighbour;
		}


		/// <summary>
		/// Despite the name, this is the circumcircle through all three points, worked in the XY
		/// plane only; Z is ignored.
		/// </summary>
		private static (Vertex, float) FindSmallestEnclosingCircle(Vertex[] apex)
		{
			var a = apex[0];
			var b = apex[1];
			var c = apex[2];

			var aSum = a.Flat.X * a.Flat.X + a.Flat.Y * a.Flat.Y;
			var bSum = b.Flat.X * b.Flat.X + b.Flat.Y * b.Flat.Y;
			var cSum = c.Flat.X * c.Flat.X + c.Flat.Y * c.Flat.Y;
			var ux = aSum * (c.Flat.Y - b.Flat.Y) + bSum * (a.Flat.Y - c.Flat.Y) + cSum * (b.Flat.Y - a.Flat.Y);
			var uy = -(aSum * (c.Flat.X - b.Flat.X) + bSum * (a.Flat.X - c.Flat.X) + cSum * (b.Flat.X - a.Flat.X));

			var a2223 = (2f * ((a.Flat.X * (c.Flat.Y - b.Flat.Y)) + (b.Flat.X * (a.Flat.Y - c.Flat.Y)) + (c.Flat.X * (b.Flat.Y - a.Flat.Y))));
			// A zero determinant means the three points are collinear in XY, so no circumcircle
			// exists.
			if (a2223 == 0f)
				throw new InvalidOperationException("Not a valid vector");

			var centre = new Vertex(ux / a2223, uy / a2223);

			// Returns the squared radius to avoid a square root; callers compare it against
			// squared distances.
			var r2 = (((centre.Flat.X - a.Flat.X) * (centre.Flat.X - a.Flat.X)) + ((centre.Flat.Y - a.Flat.Y) * (centre.Flat.Y - a.Flat.Y)));
			return (centre, r2);
		}


		private bool IsCCW(Vertex a, Vertex b, Vertex c)
		{
			// Positive 2D cross product means counter-clockwise; collinear points give zero and
			// count as not CCW.
			return ((((b.Flat.X - a.Flat.X) * (c.Flat.Y - a.Flat.Y)) - ((c.Flat.X - a.Flat.X) * (b.Flat.Y - a.Flat.Y))) > 0);
		}

		/// <summary>
		/// tells us if these trianlges share an edge. 
		/// that is share two vertices
		/// </summary>
		public bool SharesEdgeWith(Triangle triangle)
		{
			// Counts by the tolerant Vertex equality, so near-coincident vertices count as shared.
			int shares = Vertices.Where(v => triangle.Vertices.Contains(v)).Count();
			return shares == 2;
		}

		public bool IsPointInsideCircumcircle(Vertex point)
		{
			var dist2 =
				((point.Flat.X - Circumcentre.Flat.X) * (point.Flat.X - Circumcentre.Flat.X)) +
				((point.Flat.Y - Circumcentre.Flat.Y) * (point.Flat.Y - Circumcentre.Flat.Y));
			// Points up to 0.0025 outside the circle (in squared units) still count as inside, so
			// cocircular points test true.
			return (dist2 - CircumradiusSquared) <= 0.0025f; // change threshhold depending what you want
		}

		internal int IndexOfVertex(Vertex a)
		{
			int vert;
			for (vert = 0; (vert < 3) && (Vertices[vert] != a); vert++) ;
			if (vert == 3) vert = -1;
			return vert;
		}

		/// <exception cref="InvalidOperationException"></exception>
		internal (EdgeRelation, Edge) FindEdgeCrossing(Vertex a, Vertex b)
		{
			CreateEdgesAsRequired();

			var vert = IndexOfVertex(a);
			if (vert < 0)
				throw new InvalidOperationException("This should not happen");

			// did we find it 
			var vert2 = IndexOfVertex(b);
			if (vert2 >= 0)
			{
				Edge edge = null;
				switch (vert + vert2)
				{
					case 1: edge = Edges[0]; break;
					case 3: edge = Edges[1]; break;
					case 2: edge = Edges[2]; break;
				}
				return (EdgeRelation.Shared, edge);
			}
			// The only edge that does not touch vertex a is the one opposite it, starting at the
			// next index.
			var v1 = (vert + 1) % 3;
			var edgeToCheck = Edges[v1];
			var edgeIntercept = TwoDLineSegments.CalculateInterceptPoint(edgeToCheck.FirstVertex.Flat, edgeToCheck.SecondVertex.Flat, a.Flat, b.Flat);
			// A NaN X from the intercept means the segment a-b does not cross that edge.
			if (float.IsNaN(edgeIntercept.Item1))
				return (EdgeRelation.None, null);

			return (EdgeRelation.Crossing, edgeToCheck);
		}

		internal Vector2[] ComputeInternalPoints()
		{
			var points = new Vector2[3];
			// Also overwrites CentrePoint.Flat, which the 3D constructor leaves at zero.
			CentrePoint.Flat = (Vertices[0].Flat + Vertices[1].Flat + Vertices[2].Flat) / 3f;
			for (int i = 0; i < 3; i++)
			{
				var internalPoint = Vector2.Normalize(CentrePoint.Flat - Vertices[i].Flat);
				// Each point is moved 0.005 from its vertex toward the centroid, so it lies just
				// inside the triangle.
				points[i] = Vertices[i].Flat + (0.005f * internalPoint);
			}
			return points;
		}

		internal void RecalculateCentre()
		{
			CentrePoint.Flat = (Vertices[0].Flat + Vertices[1].Flat + Vertices[2].Flat) / 3f;
		}

		internal Edge FindZCrossingEdge(float edgeOnContour)
		{
			// like > edgeStationK && < edgeStationKp1 || > kp1 && < k
			foreach (var edge in this.Edges)
			{
				// Strict comparisons mean an edge with an endpoint exactly at the contour height
				// never counts as crossing.
				if (edge.FirstVertex.XYZ.Z > edgeOnContour && edge.SecondVertex.XYZ.Z < edgeOnContour || edge.FirstVertex.XYZ.Z < edgeOnContour && edge.SecondVertex.XYZ.Z > edgeOnContour)
					return edge;
			}
			return null;
		}

		/// <summary>
		/// A plane can cross at most two edges of a triangle; the pair is null when none cross, and
		/// the second is null when only one crosses.
		/// </summary>
		internal (Edge, Edge) FindTwoZCrossingEdges(float edgeOnContour)
		{
			Edge edge = null;
			Edge edge2 = null;

			// like > edgeStationK && < edgeStationKp1 || > kp1 && < k
			foreach (var e in this.Edges)
			{
				if (e.FirstVertex.XYZ.Z > edgeOnContour && e.SecondVertex.XYZ.Z < edgeOnContour || e.FirstVertex.XYZ.Z < edgeOnContour && e.SecondVertex.XYZ.Z > edgeOnContour)
				{
					if (edge == null)
					{
						edge = e;
						continue;
					}
					else
					{
						edge2 = e;
						break;
					}
				}
			}
			return (edge, edge2);
		}

		/// <summary>
		/// Returns the edge between the two real vertices when exactly one vertex is a flat
		/// super-geometry point, else null.
		/// </summary>
		internal Edge GetBoundaryEdge()
		{
			int count = 0;
			var verts = new Vertex[3];
			foreach (var v in this.Vertices)
				if (!v.IsFlat)
				{
					verts[count] = v;
					count++;
				}
			if (count == 2)
			{
				return new Edge(verts[0], verts[1], id);
			}
			return null;
		}


		internal Edge FindContourEdge(float edgeOnContour)
		{
			// like > edgeStationK && < edgeStationKp1 || > kp1 && < k
			foreach (var edge in this.Edges)
			{
				if (edge.IsEdgeInContourPlane(edgeOnContour))
					return edge;
			}
			return null;
		}

		internal Vertex FindVertexAtZ(float edgeOnContour)
		{
			// like > edgeStationK && < edgeStationKp1 || > kp1 && < k
			foreach (var vertex in this.Vertices)
			{
				if (Math.Abs(vertex.XYZ.Z - edgeOnContour) < 0.0001f)
					return vertex;
			}
			return null;
		}

		/// <summary>
		/// Stops as soon as either count reaches two, so a result is reached after at most three
		/// vertices.
		/// </summary>
		internal bool HasTwoRealVertices()
		{
			var superCount = 0;
			var normalCount = 0;
			foreach (var v in this.Vertices)
			{
				if (v.IsFlat)
					superCount++;
				else
					normalCount++;
				if (superCount >= 2)
					return false;
				if (normalCount >= 2)
					return true;
			}
			return false;
		}

		public float Area(bool excludeIfVertical = false)
		{
			if (excludeIfVertical)
			{
				// its vertical , just forget it 
				const float v = 0.02f;
				// Normal has length 0.1, so this ratio is the Z part of the unit normal; below
				// 0.02 the face is near vertical.
				var k = Normal.Z / Normal.Length();
				if (Math.Abs(k) < v)
					return 0;
			}
			return Area(Vertices[0].XYZ, Vertices[1].XYZ, Vertices[2].XYZ);
		}

		/// <summary>
		/// Computing the area of a triangle using Herons formula is a complex task when you are dealing with 3D triangles as opposed to 2D triangles. When computing the area of a 3D triangle using Herons formula you need to do the calculation in two planes, project the 3D coordinates to 2D coordinates.[2]
		/// A much simpler solution to computing the area of a 3D triangle in the Euclidean space is to use cross product. The cross product of two vectors, one from P1 to P2 and one from P1 to P3 yields a vector, the magnitude of which is the area of the parallelogram.
		/// The full mathematical solution is discussed here such that you are left with one line of code:
		/// <see cref="http://realtimecollisiondetection.net/blog/?p=33"/>
		/// </summary>
		public static float Area(Vector3 p1, Vector3 p2, Vector3 p3)
		{
			var lineAB = p2 - p1;
			var lineAC = p3 - p1;

			// https://www.tutorialspoint.com/computing-the-area-of-a-3d-triangle
			var crossProduct = Vector3.Cross(lineAB, lineAC);
			return (float)crossProduct.Length() / 2f;
		}

		internal (Triangle, Edge) FindNeighbourAcrossEdge(Edge edge, Vertex apex1, Vertex apex2)
		{
			var t = edge.GetSharedTriangle(this, false);
			if (t == null)
				return (null, null);

			// If the neighbour holds apex2, the walk toward apex2 has arrived and no further edge
			// is needed.
			if (t.IndexOfVertex(apex2) >= 0)
				return (t, null);

			t.CreateEdgesAsRequired();
			Edge edgeIntersect = null;
			// we found a third point ... hopefully 
			foreach (var ep in t.Edges)
			{
				// The edge just crossed is skipped so the walk moves forward instead of back.
				if (!ep.SameAs(edge))
					if (!float.IsNaN(TwoDLineSegments.CalculateInterceptPoint(ep.FirstVertex.Flat, ep.SecondVertex.Flat, apex1.Flat, apex2.Flat).Item1))
					{
						edgeIntersect = ep;
						break;
					}
			}
			return (t, edgeIntersect);
		}

		public override string ToString()
		{
			return string.Format(StringTable.Lookup(14819), id, SuperGeometry ? StringTable.Lookup(14815) : "", Vertices[0], Vertices[1], Vertices[2]);
		}

		internal enum EdgeRelation
		{
			None = 0,
			Crossing = 1,
			Shared = 2,
		}

		internal enum TriangleState
		{
			Empty = 0,
			Open = 1,
			Processing = 2,
		}
	}
}
