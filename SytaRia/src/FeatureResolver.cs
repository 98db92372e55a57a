/*
 * Reconciles overlapping feature edges found on one room outline section into a single consistent
 * set of edges and points. The call order is BuildPairs, then EnsureFeatureCoverage, then
 * ExtractResult. BuildPairs classifies every ordered pair of distinct edges by endpoint closeness
 * and collinearity. EnsureFeatureCoverage gives each pair a FeatureGroup: agreeing or mismatching
 * edges merge at averaged ends, unrelated edges stay as they are, and overlapping edges become
 * Contradiction copies. ExtractResult then picks one group per feature and walks the spans between
 * consecutive junctions, emitting either the features in a span or one Contradiction edge covering
 * it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;

using SytaRia.Model.Outputs.Walls;

using SytaRia.Settings;

class FeatureResolver
{
    private readonly FloorSection _room;
    
    private readonly System.Collections.Generic.List<ISegmentGroup> _points;
    
    private readonly System.Collections.Generic.List<PlanEdge> _features;
    
    /// <summary>
    /// Holds both (a,b) and (b,a) as separate entries, each classified on its own. The resolve
    /// methods share one group between a pair and its reverse.
    /// </summary>
    private readonly List<FeaturePair> _pairs = new();

    private readonly System.Collections.Generic.List<FeatureGroup> _groups = new();
    
    public FeatureResolver(FloorSection room, List<ISegmentGroup> points, List<PlanEdge> features)
    {
        _room = room;
        _points = points;
        _features = features;
    }
    
    public FloorSection Outline
    {
        get => _room;
        private init => _room = value;
    }

    public List<ISegmentGroup> Points
    {
        get => _points;
        private init => _points = value;
    }

    public List<PlanEdge> Features
    {
        get => _features;
        private init => _features = value;
    }
    
    public List<FeaturePair> Pairs
    {
        get => _pairs;
        private init => _pairs = value;
    }

    public List<FeatureGroup> Groups
    {
        get => _groups;
        private init => _groups = value;
    }

    /// <summary>
    /// Compares edges by reference and skips each edge against itself, so n edges give n*(n-1)
    /// ClassifyPair calls; for example, 3 edges give 6.
    /// </summary>
    public void BuildPairs()
    {
        foreach (var edge in Features)
        {
            foreach (var e2 in Features)
            {
                if (edge != e2)
                {
                    FeaturePair pair = ClassifyPair(edge, e2);
                    AddPairIfNew(pair);
                }
            }
        }
    }

    /// <summary>
    /// Treats two ends as matching when they lie within FeatureAgreementThreshold, in either
    /// orientation. Only the first edge's two ends are tested against the second edge, so (a,b) and
    /// (b,a) can get different relations.
    /// </summary>
    public static FeaturePair ClassifyPair(PlanEdge edge, PlanEdge e2)
    {
        float threshold = FloorPlanSettings.FeatureAgreementThreshold;
        bool edge01 = EdgeFactory.AreNear(edge.Nodes[0], e2.Nodes[0], threshold) ||
                        EdgeFactory.AreNear(edge.Nodes[0], e2.Nodes[1], threshold);
        bool eq1 = EdgeFactory.AreNear(edge.Nodes[1], e2.Nodes[0], threshold) ||
                        EdgeFactory.AreNear(edge.Nodes[1], e2.Nodes[1], threshold);

        LinearFunction temp = new(e2.Nodes[0].Position, e2.Nodes[1].Position);
        bool p01eq = LineIntersections.IsOnLine(edge.Nodes[0].Position, temp, true);
        bool p02eq = LineIntersections.IsOnLine(edge.Nodes[1].Position, temp, true);

        // Both ends matching is checked before collinearity, so two coinciding edges are never
        // classed as Contradiction. Only equal types count as Agreement; different types count as
        // Mismatch.
        if ((edge01) && (eq1))
        {
            return edge.FeatureType == e2.FeatureType ? new(edge, e2, PairRelation.Agreement) : new(edge, e2, PairRelation.Mismatch);
        }

        // Either end of the first edge lying on the infinite line through the second edge is
        // enough to mark a Contradiction.
        if (p01eq || p02eq)
        {
            return new(edge, e2, PairRelation.Contradiction);
        }

        return new(edge, e2, PairRelation.Unrelated);
    }

    /// <summary>
    /// Treats a pair as a duplicate only when both edges match by reference in the same order and
    /// the relation is equal. A reversed pair is therefore stored separately. Each call scans the
    /// whole list.
    /// </summary>
    public void AddPairIfNew(FeaturePair pair)
    {
        FeaturePair match = null;
        foreach (FeaturePair pair2 in Pairs)
        {
            bool equals0 = pair2.Features[0] == pair.Features[0];
            bool equals1 = pair2.Features[1] == pair.Features[1];
            bool recEquals = pair2.Relation == pair.Relation;
        
            if (equals0 && equals1 && equals1 && recEquals)
            {
                match = pair2;
            }
        }
        
        if (match == null)
        {
            Pairs.Add(pair);
        }
    }

    /// <summary>
    /// Works through the edges in Features order, resolving the pairs whose first edge is the
    /// current one. An edge that appears in no pair as first edge, such as the only feature, gets a
    /// self-pair marked Unrelated. ResolveSimpleLink turns that self-pair into a group holding just
    /// that edge.
    /// </summary>
    public void EnsureFeatureCoverage()
    {
        foreach (PlanEdge edge in Features)
        {
            bool found = false;
            var temp = new List<FeaturePair> { };
            foreach (FeaturePair pairs2 in Pairs)
            {
                if (pairs2.Features[0] == edge)
                {
                    found = true;
                    // A pair grouped earlier, as the reverse of a pair already resolved, is not
                    // collected again.
                    if (!pairs2.IsGrouped)
                    {
                        temp.Add(pairs2);
                    }
                }
            }

            if (!found)
            {
                FeaturePair pairg = new(edge, edge, PairRelation.Unrelated);
                AddPairIfNew(pairg);
                temp.Add(pairg);
            }

            foreach (FeaturePair pair2 in temp)
            {
                if (!pair2.IsGrouped)
                {
                    ResolvePair(pair2);
                }
            }
        }
    }

    /// <summary>
    /// Contradiction and any relation not listed above both go to ResolveContradiction.
    /// </summary>
    public void ResolvePair(FeaturePair pair)
    {
        switch(pair.Relation)
        {
        case PairRelation.Agreement:
            ResolveAgreement(pair);
            break;
        case PairRelation.Unrelated:
            ResolveSimpleLink(pair);
            break;
        case PairRelation.Mismatch:
            ResolvePriorityMatch(pair);
            break;
        case PairRelation.Contradiction:
        default:
            ResolveContradiction(pair);
            break;
        }
    }

    /// <summary>
    /// Builds one new edge whose ends are the midpoints of matched end pairs and whose type is the
    /// shared type. The same group is given to the reverse pair, so both directions point to one
    /// object.
    /// </summary>
    public void ResolveAgreement(FeaturePair pair)
    {
        FeatureType type0 = pair.Features[0].FeatureType;
        FeatureType type1 = pair.Features[1].FeatureType;
        if (type0 != type1)
        {
            throw new InvalidOperationException($"Features marked as agreement do not, in fact, agree; Types don't match: {type0} vs {type1}");
        }

        // If several pairs match in reverse, the last one found in Pairs is used.
        FeaturePair? inversePair = null;
        foreach (FeaturePair e2 in Pairs)
        {
            if (e2.Features[1] == pair.Features[0] && e2.Features[0] == pair.Features[1])
            {
                inversePair = e2;
            }
        }
        
        ISegmentGroup p01 = pair.Features[0].Nodes[0];
        ISegmentGroup? p02 = null;
        // If both ends of the second edge lie near p01, the later one in Nodes is taken.
        foreach(ISegmentGroup p in pair.Features[1].Nodes)
        {
            if (EdgeFactory.AreNear(p01, p, FloorPlanSettings.FeatureAgreementThreshold))
            {
                p02 = p;
            }
        }

        // Throws when no end of the second edge lies within the threshold of this end.
        if (p02 == null)
        {
            throw new InvalidOperationException("Features marked as agreement do not, in fact, agree");
        }

        Vector2 averagePoint1 = EdgeFactory.Midpoint(p01, p02);

        ISegmentGroup p11 = pair.Features[0].Nodes[1];
        ISegmentGroup? p12 = null;
        foreach(ISegmentGroup p in pair.Features[1].Nodes)
        {
            if(EdgeFactory.AreNear(p11, p, FloorPlanSettings.FeatureAgreementThreshold))
            {
                p12 = p;
            }
        }

        if (p12 == null)
        {
            throw new InvalidOperationException("Features marked as agreement do not, in fact, agree");
        }

        Vector2 averagePoint2 = EdgeFactory.Midpoint(p11, p12);

        // The group's node and edge are new objects tied to _room, not the original edges' nodes.
        var composite = new FeatureGroup(_room, averagePoint1, averagePoint2, type0);
        
        pair.Group = composite;

        if (inversePair != null)
        {
            inversePair.Group = composite;
        }
    }

    /// <summary>
    /// Groups only the pair's first edge, with its own nodes, unchanged. The second edge and the
    /// reverse pair are left for their own turn.
    /// </summary>
    public void ResolveSimpleLink(FeaturePair pair)
    {
        ISegmentGroup nodeA = pair.Features[0].Nodes[0];
        ISegmentGroup nodeB = pair.Features[0].Nodes[1];
        PlanEdge edge = pair.Features[0];
        
        var nodes = new List<ISegmentGroup> {
                nodeA, 
                nodeB
            };
        var edges = new List<PlanEdge> {
            edge
        };
        var composite = new FeatureGroup(nodes, edges);
        
        pair.Group = composite;
    }

    /// <summary>
    /// Uses the same end matching and averaging as ResolveAgreement. The merged edge takes
    /// whichever of the two types has the lowest FeatureTypePriorities value; for example,
    /// priorities 2 and 1 pick the second edge's type.
    /// </summary>
    public void ResolvePriorityMatch(FeaturePair pair)
    {
        FeaturePair? inversePair = null;
        foreach (FeaturePair p in Pairs)
        {
            if (p.Features[1] == pair.Features[0] && p.Features[0] == pair.Features[1])
            {
                inversePair = p;
            }
        }
        
        ISegmentGroup p01 = pair.Features[0].Nodes[0];
        ISegmentGroup? p02 = null;
        foreach(ISegmentGroup outerPo in pair.Features[1].Nodes)
        {
            if (EdgeFactory.AreNear(p01, outerPo, FloorPlanSettings.FeatureAgreementThreshold))
            {
                p02 = outerPo;
            }
        }

        if (p02 == null)
        {
            throw new InvalidOperationException("Features marked as agreement do not, in fact, agree");
        }

        Vector2 averagePoint = EdgeFactory.Midpoint(p01, p02);

        ISegmentGroup p11 = pair.Features[0].Nodes[1];
        ISegmentGroup? p12 = null;
        foreach(ISegmentGroup p1 in pair.Features[1].Nodes)
        {
            if(EdgeFactory.AreNear(p11, p1, FloorPlanSettings.FeatureAgreementThreshold))
            {
                p12 = p1;
            }
        }

        if (p12 == null)
        {
            throw new InvalidOperationException("Features marked as agreement do not, in fact, agree");
        }

        Vector2 averagePoint1 = EdgeFactory.Midpoint(p11, p12);

        List<FeatureType> edgeTypes = new();
        foreach (PlanEdge edge in pair.Features)
        {
            edgeTypes.Add(edge.FeatureType);
        }

        // OrderBy is a stable sort, so when the two priorities are equal the first edge's type
        // wins.
        FeatureType resultType = edgeTypes.OrderBy(a => FloorPlanSettings.FeatureTypePriorities[a]).First();
        var composite = new FeatureGroup(_room, averagePoint, averagePoint1, resultType);
        
        pair.Group = composite;
        
        if (inversePair != null)
        {
            inversePair.Group = composite;
        }
    }

    /// <summary>
    /// Collects, without duplicates, every edge and node of the pair and of its reverse, then
    /// replaces each edge with a Contradiction-typed copy. No positions are averaged here.
    /// </summary>
    public void ResolveContradiction(FeaturePair pair)
    {
        FeaturePair? inversePair = null;
        foreach (FeaturePair p in Pairs)
        {
            if (p.Features[1] == pair.Features[0] && p.Features[0] == pair.Features[1])
            {
                inversePair = p;
            }
        }

        var edges = new List<PlanEdge> ();
        var nodes = new List<ISegmentGroup> ();

        foreach (PlanEdge edge in pair.Features)
        {
            if (!edges.Contains(edge))
            {
                edges.Add(edge);
            }

            foreach (ISegmentGroup node in edge.Nodes)
            {
                if (!nodes.Contains(node))
                {
                    nodes.Add(node);
                }
            }
        }

        if (inversePair != null)
        {
            foreach (PlanEdge edge in inversePair.Features)
            {
                if (!edges.Contains(edge))
                {
                    edges.Add(edge);
                }
                
                foreach (ISegmentGroup node in edge.Nodes)
                {
                    if (!nodes.Contains(node))
                    {
                        nodes.Add(node);
                    }
                }
            }
        }

        var temp = new List<PlanEdge>();
        foreach (PlanEdge edge in edges)
        {
            // The copies reuse the original node objects, so the group's nodes and the copied
            // edges' nodes are the same objects.
            var repairEdge = new PlanEdge(edge.StartNode, edge.Nodes[0], edge.Nodes[1], FeatureType.Contradiction, new Dictionary<RoomData, float>());
            temp.Add(repairEdge);
        }

        var composite = new FeatureGroup(nodes, temp);
        
        pair.Group = composite;
        
        if (inversePair != null)
        {
            inversePair.Group = composite;
        }
    }

    /// <summary>
    /// Must run after EnsureFeatureCoverage, which leaves every feature with at least one grouped
    /// pair. It returns junctions plus new edge nodes, and the kept or repaired edges in span
    /// order.
    /// </summary>
    public (List<ISegmentGroup>, List<PlanEdge>) ExtractResult()
    {
        var groups = new List<FeatureGroup>();
        var contradictions = new List<PlanEdge>();

        foreach (PlanEdge feature in Features)
        {
            var resolved = new List<FeaturePair>();
            foreach (FeaturePair pair in Pairs)
            {
                if (pair.IsGrouped && pair.Features[0] == feature)
                {
                    resolved.Add(pair);
                }
            }

            bool hasContradiction = false;
            bool hasMismatch = false;
            bool hasAgreement = false;
            foreach (FeaturePair pair in resolved)
            {
                if (pair.Relation == PairRelation.Contradiction)
                {
                    hasContradiction = true;
                }

                if (pair.Relation == PairRelation.Mismatch)
                {
                    hasMismatch = true;
                }

                if (pair.Relation == PairRelation.Agreement)
                {
                    hasAgreement = true;
                }
            }

            // A single contradicting pair outweighs any agreement or mismatch for that feature,
            // which is then handled per span below.
            if (hasContradiction)
            {
                contradictions.Add(feature);
            }
            else
            {
                FeatureGroup group;
                // Preference order is the first Mismatch group, then the first Agreement group,
                // then the first resolved pair of any kind.
                if (hasMismatch)
                {
                    group = resolved.First(p => p.Relation == PairRelation.Mismatch).Group;
                }
                else if (hasAgreement)
                {
                    group = resolved.First(p => p.Relation == PairRelation.Agreement).Group;
                }
                else
                {
                    group = resolved.First().Group;
                }

                // The same group reached from both edges of a pair is kept only once.
                if (!groups.Contains(group))
                {
                    groups.Add(group);
                }
            }
        }

        var points = new List<ISegmentGroup>();
        // Spans follow the order the junctions have in Points, and every junction is kept as a
        // point.
        var junctions = new List<Junction>();
        foreach (ISegmentGroup point in Points)
        {
            if (point is Junction junction)
            {
                junctions.Add(junction);
                points.Add(point);
            }
        }

        var features = new List<PlanEdge>();
        var graph = new PlanGraph();
        foreach (FeatureGroup group in groups)
        {
            foreach (PlanEdge feature in group.Features)
            {
                if (!features.Contains(feature))
                {
                    features.Add(feature);
                    graph.AddUnique(feature);
                }
            }

            foreach (ISegmentGroup point in group.Points)
            {
                if (!points.Contains(point))
                {
                    points.Add(point);
                }
            }
        }

        foreach (PlanEdge feature in contradictions)
        {
            foreach (ISegmentGroup point in feature.Nodes)
            {
                if (!points.Contains(point))
                {
                    points.Add(point);
                }
            }
        }

        // Positions along the room outline for every collected point are passed to LiesBetween to
        // decide which span each feature falls in.
        Dictionary<ISegmentGroup, float> positions = EdgeFactory.PositionsAlongOutline(points, _room.Outline, null, null);

        var result = new List<PlanEdge>();
        // Visits every span, including the one from the last junction back to the first;
        // with fewer than two junctions the result is empty.
        for (int index = 0; index < (junctions.Count < 2 ? 0 : junctions.Count); index++)
        {
            // Pairs junction i with the next one, so with 3 junctions the spans are 0-1, 1-2 and
            // 2-0.
            Junction start = CircularListExtensions.WrapItem(junctions, index);
            Junction end = CircularListExtensions.NextItem(junctions, index);
            bool contradicted = false;
            var between = new List<PlanEdge>();

            foreach (PlanEdge feature in features)
            {
                if (EdgeFactory.LiesBetween(feature, positions, start, end) && !between.Contains(feature))
                {
                    between.Add(feature);
                }
            }

            foreach (PlanEdge feature in contradictions)
            {
                if (EdgeFactory.LiesBetween(feature, positions, start, end))
                {
                    contradicted = true;
                    break;
                }
            }

            // Any contradiction in a span replaces all of that span's features with one
            // Contradiction edge from the start junction to the end junction.
            if (contradicted)
            {
                var repairEdge = new PlanEdge(_room, start, end, FeatureType.Contradiction, new Dictionary<RoomData, float>());
                result.Add(repairEdge);
            }
            else
            {
                result.AddRange(between);
            }
        }

        // Junctions come first, followed by other nodes of the result edges in order of first
        // appearance.
        var resultPoints = new List<ISegmentGroup>(junctions);
        foreach (PlanEdge edge in result)
        {
            foreach (ISegmentGroup node in edge.Nodes)
            {
                if (!resultPoints.Contains(node))
                {
                    resultPoints.Add(node);
                }
            }
        }

        return (resultPoints, result);
    }
}
