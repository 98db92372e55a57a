/*
 * Records an ordered pair of plan edges, how they relate, and the FeatureGroup assigned once the
 * pair is resolved.
 */
using System.Collections.Generic;

class FeaturePair
{
    private readonly System.Collections.Generic.List<PlanEdge> _features;
    
    private readonly PairRelation _relationship;
    
    private FeatureGroup _group;
    
    public System.Collections.Generic.List<PlanEdge> Features
    {
        get => _features;
        private init => _features = value;
    }

    public PairRelation Relation
    {
        get => _relationship;
        private init => _relationship = value;
    }

    public FeatureGroup Group
    {
        get => _group;
        set => _group = value;
    }
    
    /// <summary>
    /// FeatureResolver uses this to skip pairs already handled, including reverse pairs grouped as
    /// a side effect of resolving their partner.
    /// </summary>
    public bool IsGrouped => Group != null;

    public FeaturePair(PlanEdge e1, PlanEdge e2, PairRelation r)
    {
        // Order matters: Features[0] is the edge the resolver looks pairs up by.
        Features = new List<PlanEdge>(2) { e1, e2 };
        Relation = r;
    }

    public override string ToString()
    {
        return $"{Relation}: {Group}";
    }
}
