/*
 * Carries the mirrors, laser segments and target point that an optimizer callback needs. Evaluate
 * has the shape of a vector-valued objective: it moves each laser by one input variable. It then
 * writes one residual per mirror and two for the gap between the target and the mean of all laser
 * endpoints.
 */
using System.Collections.Generic;
using System.Numerics;

class LaserOptimizerContext
{
    private System.Collections.Generic.List<Mirror> _mirrors;
    
    private System.Collections.Generic.List<LinkedSegment> _lasers;
    
    private System.Numerics.Vector2 _target;

    public int LaserCount;

    public int MirrorCount;

    public int VariableCount;

    public System.Collections.Generic.List<Mirror> Mirrors
    {
        get => _mirrors;
        set => _mirrors = value;
    }
    
    public List<LinkedSegment> Lasers
    {
        get => _lasers;
        set => _lasers = value;
    }

    public Vector2 Target
    {
        get => _target;
        set => _target = value;
    }

    public LaserOptimizerContext(List<Mirror> mirrors, List<LinkedSegment> lasers)
    {
        Mirrors = mirrors;
        Lasers = lasers;
        LaserCount = lasers.Count;
        MirrorCount = mirrors.Count;
        // The two extra outputs are the X and Y of the target gap, so fx must hold MirrorCount + 2
        // values.
        VariableCount = MirrorCount + 2;
    }

    /// <summary>
    /// x needs at least LaserCount entries. grad is never read, so no derivatives are supplied, and
    /// the method returns 0 after filling fx.
    /// </summary>
    public static int Evaluate(double[] x, double[] fx, System.Collections.Generic.IList<double>[]? grad, object? prv)
    {
        if(prv==null)
        {
            throw new System.ArgumentNullException("prv");
        }
        LaserOptimizerContext? con = prv as LaserOptimizerContext;

        if(con==null)
        {
            throw new System.NullReferenceException("Failed to get valid LaserOptimizerContext");
        }

        // All lasers are reset before any of them is moved.
        for (int i = 0; i < con.LaserCount; i++)
        {
            con.Lasers[i].Reset();
        }

        Vector2 a = Vector2.Zero;

        for (int i = 0; i < con.LaserCount; i++)
        {
            con.Lasers[i].MoveAndClamp((float)x[i]);
            a += con.Lasers[i].Start.Position;
            a += con.Lasers[i].End.Position;
        }

        for (int i = 0; i < con.MirrorCount; i++)
        {
            Mirror line = con.Mirrors[i];
            // The residual is zero when the intercept lies exactly Offset along the mirror. Scale
            // weights it, so a distance of 3 with Offset 1 and Scale 2 gives 4.
            float dPM = (line.GetDistanceToIntercept() - line.Offset) * line.Scale;
            fx[i] = dPM;
        }

        // Divides the endpoint sum by the 2*LaserCount endpoints. With no lasers this is 0/0,
        // giving NaN components.
        Vector2 c = a / (con.LaserCount * 2.0f);
        
        Vector2 cGD = con.Target - c;
            
        fx[con.MirrorCount] = cGD.X;
        fx[con.MirrorCount + 1] = cGD.Y;
                
        return 0;
    }

    /// <summary>
    /// Raises x*shift to power and, when unsigned is true, multiplies by the sign of x. For
    /// example, x=-2, shift=1, power=2 gives -4, and x=0 gives 0.
    /// </summary>
    public static float SignedPower(float x, float shift, int power,  bool unsigned=true)
    {
        return (System.MathF.Pow(x*shift, power))*(unsigned ? System.MathF.Sign(x) : 1);
    }
}
