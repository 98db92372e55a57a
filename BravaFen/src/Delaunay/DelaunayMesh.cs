/*
 * Builds a Delaunay triangulation with the Bowyer–Watson method and can then force an outline into
 * it. Two super triangles covering a square are the start of each insertion pass. For each point,
 * the triangles whose circumcircle holds it are cut out, and the hole is refilled with a fan of
 * triangles from the point. When an outline is set, each outline segment is pushed into the mesh:
 * the triangles it crosses are removed and both sides are refilled with fans. The result is then
 * gathered into Triangles and Edges. workingTriangles is the shared live mesh, created by
 * InsertVertices and read by the other steps.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Numerics;

using Vector2= System.Numerics.Vector2;
using Vector3=System.Numerics.Vector3;
using Vector4=System.Numerics.Vector4;
using Quaternion=System.Numerics.Quaternion;

namespace BravaFen.Delaunay;

internal class DelaunayMesh
{
    /// <summary>
    /// Half the side of the super square. IsWithinBounds takes 95% of it as a limit on each axis,
    /// measured from the origin. Example: size 100 gives a limit of 95, so (94, -94) passes and
    /// (96, 0) fails.
    /// </summary>
    private float halfSize;
    /// <summary>
    /// The two triangles p-q-r and p-r-t that split the square along the p-r diagonal; every
    /// InsertVertices call starts a fresh working set from them.
    /// </summary>
    private IEnumerable<Triangle> superTriangles;
    private List<Vertex> superVertices;
    /// <summary>
    /// Ordered outline points; each consecutive pair is one segment to enforce. When it is null or
    /// empty, the constraint step and the inside test are skipped.
    /// </summary>
    private List<Vertex> boundary;

    internal Quaternion Rotation { get; set; } = Quaternion.Identity;

    /// <summary>
    /// The live triangulation during insertion; it stays null until InsertVertices runs, and
    /// InsertVertex throws while it is null.
    /// </summary>
    private HashSet<Triangle> workingTriangles;

    internal List<Triangle> Triangles;

    /// <summary>
    /// In the unconstrained case this holds the edges taken from discarded super triangles; with an
    /// outline it holds the outline segments.
    /// </summary>
    internal List<Edge> Edges = new List<Edge>();
    internal float TotalEdgeLength;

    /// <summary>
    /// size is a half width. Example: centre (0, 0) and size 10 give corners (-10, -10), (-10, 10),
    /// (10, 10) and (10, -10).
    /// </summary>
    public DelaunayMesh(Vector2 centre, float size, List<Vertex> outline)
    {
        halfSize = size;
        Vertex p = new Vertex(centre.X - size, centre.Y - size);
        Vertex q = new Vertex(centre.X - size, centre.Y + size);
        Vertex r = new Vertex(centre.X + size, centre.Y + size);
        Vertex t = new Vertex(centre.X + size, centre.Y - size);
        superVertices = new List<Vertex> { p, q, r, t };
        Triangle first = new Triangle(p, q, r);
        Triangle second = new Triangle(p, r, t);
        superTriangles = new List<Triangle> { first, second };
        boundary = outline;
    }

    public bool IsWithinBounds(Vertex vertex)
    {
        float limit = halfSize * 0.95f;
        return Math.Abs(vertex.Flat.X) < (double)limit && Math.Abs(vertex.Flat.Y) < (double)limit;
    }
    /// <summary>
    /// Nulls the Vertices of every old triangle and drops both triangle sets, then rebuilds the
    /// super square. boundary and Edges are left as they were.
    /// </summary>
    public void Reset(Vector2 centre, float size)
    {

        if (workingTriangles != null){
            foreach (var triangle in workingTriangles){
                triangle.Vertices = null;
            }
            workingTriangles.Clear();
            workingTriangles = null;
        }
        if (Triangles != null){
            foreach (var triangle in Triangles){
                triangle.Vertices = null;
            }
            Triangles.Clear();
            Triangles = null;
        }

        this.halfSize = size;
        Vertex p = new Vertex(centre.X - size, centre.Y - size);
        Vertex q = new Vertex(centre.X - size, centre.Y + size);
        Vertex r = new Vertex(centre.X + size, centre.Y + size);
        Vertex t = new Vertex(centre.X + size, centre.Y - size);
        this.superVertices = new List<Vertex> { p, q, r, t };
        Triangle first = new Triangle(p, q, r);
        Triangle second = new Triangle(p, r, t);
        this.superTriangles = new List<Triangle> { first, second };

    }
    /// <summary>
    /// Each unlocked point is inserted in turn into the working set. The outline constraint is then
    /// applied, and the kept triangles are returned together with extraVertices.
    /// </summary>
    public (List<Triangle>, List<Vertex>) InsertVertices(IEnumerable<Vertex> vertices)
    {
        List<Vertex> extraVertices = new List<Vertex>();
        workingTriangles = new HashSet<Triangle>(superTriangles);
        foreach (Vertex point in vertices)
        {
            if (point.IsLocked)
            {
                continue;
            }
            // The cavity is every triangle whose circumcircle contains the point; its outer edges
            // are found before any triangle is removed.
            ISet<Triangle> cavity = FindTrianglesInCircumcircle(point, workingTriangles);
            List<Edge> cavityEdges = GetUniqueEdges(cavity);
            // Unlinks removed triangles from their vertices. ConstrainBoundary later starts its
            // search from vertex.Triangles, so stale entries would lead it into deleted triangles.
            foreach (var triangle in cavity)
            {
                foreach (var vertex in triangle.Vertices)
                {
                    vertex.Triangles.Remove(triangle);
                }
            }
            workingTriangles.RemoveWhere(t => cavity.Contains(t));
            // Edges that already touch the point are skipped, so no triangle is built with the
            // point twice.
            foreach (Edge edge in cavityEdges.Where(e => e.FirstVertex != point && e.SecondVertex != point))
            {
                Triangle newTriangle = new Triangle(point, edge.FirstVertex, edge.SecondVertex);
                workingTriangles.Add(newTriangle);
            }
        }
        if (boundary != null && boundary.Count > 0)
        {
            ConstrainBoundary();
        }
        CollectTriangles(extraVertices);
        return (this.Triangles, extraVertices);
    }

    /// <summary>
    /// Inserts a single point into the existing working set, so InsertVertices must have run first.
    /// A locked point returns the current Triangles unchanged. The outline is not enforced here,
    /// but CollectTriangles still filters by it.
    /// </summary>
    [Obsolete]
    public List<Triangle> InsertVertex(Vertex point)
    {
        if (workingTriangles == null || superVertices == null || superTriangles == null)
        {
            throw new InvalidOperationException(StringTable.Lookup(15505));
        }
        List<Vertex> c = new List<Vertex>();
        if (point.IsLocked)
        {
            return Triangles;
        }
        ISet<Triangle> triangleInCircle = FindTrianglesInCircumcircle(point, workingTriangles);
        List<Edge> twds = GetUniqueEdges(triangleInCircle);
        foreach (var item in triangleInCircle)
        {
            foreach (var item2 in item.Vertices)
            {
                item2.Triangles.Remove(item);
            }
        }

        workingTriangles.RemoveWhere(t => triangleInCircle.Contains(t));
        foreach (Edge item3 in twds.Where(e => e.FirstVertex != point && e.SecondVertex != point))
        {
            Triangle item4 = new Triangle(point, item3.FirstVertex, item3.SecondVertex);
            workingTriangles.Add(item4);
        }
        CollectTriangles(c);
        return Triangles;
    }

    /// <summary>
    /// Joins the point to every loop edge that does not touch it. Example: a loop A-B, B-C, C-P,
    /// P-A with point P gives the triangles P-A-B and P-B-C.
    /// </summary>
    internal HashSet<Triangle> CreateFanTriangles(EdgeLoop loop, Vertex point)
    {
        HashSet<Triangle> hashSet = new HashSet<Triangle>();
        foreach (var item in loop.edges.Where(e => e.FirstVertex != point && e.SecondVertex != point))
        {
            Triangle item2 = new Triangle(point, item.FirstVertex, item.SecondVertex);
            hashSet.Add(item2);
        }
        return hashSet;
    }
    /// <summary>
    /// Walks the outline pairs (boundary[i-1], boundary[i]). While no segment has been processed
    /// yet, a segment whose start vertex has no triangles is skipped.
    /// </summary>
    internal void ConstrainBoundary()
    {
        HashSet<Triangle> triangles = new HashSet<Triangle>();
        EdgeLoop collisionInfo = new EdgeLoop();
        bool flag = true;
        int i = 1;
        while (i < boundary.Count)
        {
            Vertex vertex = boundary[i - 1];
            Vertex vertex2 = boundary[i];
            if (flag && vertex.Triangles.Count == 0)
            {
                Vertex vertex3 = boundary.Last();
                if (vertex3 != vertex || vertex3.Triangles.Count <= 0)
                {
                    i++;
                    continue;
                }

                vertex = vertex3;
            }

            flag = false;
            int j = 0;
            triangles.Clear();
            var array = vertex.Triangles.ToArray();
            Triangle.EdgeRelation es = Triangle.EdgeRelation.None;
            // Tries each triangle around the start vertex until one reports a relation other than
            // None. Shared means the segment already is a mesh edge, and nothing more is done for
            // it.
            while (es == Triangle.EdgeRelation.None && j < array.Length)
            {
                Triangle item = array[j];
                (Triangle.EdgeRelation, Edge) tuple = item.FindEdgeCrossing(vertex, vertex2);
                es = tuple.Item1;
                if (es != Triangle.EdgeRelation.Shared)
                {
                    if (es == Triangle.EdgeRelation.Crossing)
                    {
                        // GroupIndex is set to the segment index, so the walk stops when it comes
                        // back to a triangle it already took for this segment. Marks left by
                        // earlier segments carry a different i, so they do not stop it.
                        item.GroupIndex = i;
                        Edge item2 = tuple.Item2;
                        triangles.Add(item);
                        collisionInfo.LoadFromTriangle(item);
                        // Steps from triangle to neighbour across each crossed edge. Every
                        // triangle it visits is collected, and the outline of the crossed region
                        // is extended in collisionInfo.
                        while (item2 != null)
                        {
                            (Triangle, Edge) tuple2 = item.FindNeighbourAcrossEdge(item2, vertex, vertex2);
                            var nextNextTriangle = tuple2.Item1;
                            if (nextNextTriangle != null)
                            {
                                item = nextNextTriangle;
                                if (item.GroupIndex == i)
                                {
                                    break;
                                }

                                item.GroupIndex = i;
                                triangles.Add(item);
                                collisionInfo.ReplaceEdge(item, item2);
                            }

                            item2 = tuple2.Item2;
                        }
                    }
                    else if (es == Triangle.EdgeRelation.None)
                    {
                        j++;
                    }
                }
            }

            if (es != Triangle.EdgeRelation.Shared)
            {
                if (es == Triangle.EdgeRelation.Crossing)
                {
                    (EdgeLoop, EdgeLoop) tuple3 = collisionInfo.SplitAtVertices(vertex, vertex2);
                    EdgeLoop item3 = tuple3.Item1;
                    EdgeLoop item4 = tuple3.Item2;
                    if (item3 == null || item4 == null)
                    {
                        throw new InvalidDataException(string.Format(StringTable.Lookup(15201), i, j, vertex, vertex2));
                    }

                    foreach (var item5 in triangles)
                    {
                        foreach (var item6 in item5.Vertices)
                        {
                            item6.Triangles.Remove(item5);
                        }
                    }

                    workingTriangles.RemoveWhere(t => triangles.Contains(t));
                    // A side with two or fewer edges, or with all edges parallel, would only give
                    // flat triangles, so it gets no fan.
                    if (item3.edges.Count > 2 && !item3.AreAllEdgesParallel())
                    {
                        HashSet<Triangle> triangles2 = CreateFanTriangles(item3, vertex);
                        workingTriangles.UnionWith(triangles2);
                    }

                    if (item4.edges.Count > 2 && !item4.AreAllEdgesParallel())
                    {
                        HashSet<Triangle> triangles3 = CreateFanTriangles(item4, vertex2);
                        workingTriangles.UnionWith(triangles3);
                    }
                }
            }

            i++;
        }
    }

    /// <summary>
    /// Rebuilds Triangles, Edges and TotalEdgeLength from the working set.
    /// </summary>
    internal void CollectTriangles(List<Vertex> extraVertices)
    {
        Triangles = new List<Triangle>();
        Edges.Clear();
        TotalEdgeLength = 0.0f;
        if (boundary == null || boundary.Count == 0)
        {

            foreach (var triangle in workingTriangles)
            {
                // Without an outline, triangles with super geometry are dropped. Their boundary
                // edge, when GetBoundaryEdge returns one, is added to Edges.
                if (triangle.SuperGeometry)
                {
                    Edge item = triangle.GetBoundaryEdge();
                    if (item != null)
                    {
                        Edges.Add(item);
                        TotalEdgeLength += item.Length();
                    }

                    continue;
                }

                Triangles.Add(triangle);
            }

            return;
        }

        foreach (var item2 in workingTriangles)
        {
            // Super triangles with fewer than two real vertices are marked Empty without a test.
            // For the others, the centre is tested against the outline and only triangles inside
            // are kept.
            if (item2.SuperGeometry && !item2.HasTwoRealVertices())
            {
                item2.state = Triangle.TriangleState.Empty;
                continue;
            }

            item2.RecalculateCentre();
            item2.state = ContourCalculator.IsPointInPolygon(boundary, item2.CentrePoint.Flat) ? Triangle.TriangleState.Processing : Triangle.TriangleState.Empty;
            if (item2.state == Triangle.TriangleState.Processing)
            {
                Triangles.Add(item2);
            }
        }

        if (boundary != null && boundary.Count > 0)
        {
            // Adds one edge per consecutive outline pair, with no closing edge from the last point
            // back to the first. Example: points A, B, C, D give three edges.
            for (int i = 1; i < boundary.Count; i++)
            {
                Edge item3 = new Edge(boundary[i], boundary[i - 1], -1);
                Edges.Add(item3);
                TotalEdgeLength += item3.Length();
            }
        }
    }
    /// <summary>
    /// Keeps the edges that occur exactly once among the cavity triangles, which are the hole's
    /// rim. Example: two triangles sharing B-C give six edges, and four remain when Edge equality
    /// matches the shared pair. The grouping depends on that equality.
    /// </summary>
    private List<Edge> GetUniqueEdges(ISet<Triangle> cavity)
    {
        List<Edge> list = new List<Edge>();
        foreach (Triangle item in cavity)
        {
            list.Add(new Edge(item.Vertices[0], item.Vertices[1], -1));
            list.Add(new Edge(item.Vertices[1], item.Vertices[2], -1));
            list.Add(new Edge(item.Vertices[2], item.Vertices[0], -1));
        }

        return list.GroupBy((e) => e).Where((g) => g.Count() == 1).Select((g) => g.First())
            .ToList();

    }
    /// <summary>
    /// Tests every candidate in a linear scan, so each insertion costs time in proportion to the
    /// current mesh size.
    /// </summary>
    private ISet<Triangle> FindTrianglesInCircumcircle(Vertex point, HashSet<Triangle> candidates)
    {
        return new HashSet<Triangle>(from twcy in candidates
                                     where twcy.IsPointInsideCircumcircle(point)
                                     select twcy);
    }
}
