// Geometry: the matrix helpers the 3D views use.
using System.Numerics;
using SolsaVel.Core.Geometry;
using SolsaVel.Core.SurfaceMesh.Utils;
using Xunit;

namespace SolsaVel.Core.Tests.Geometry;

public class Math3DTests
{
    [Fact]
    public void CopyIntoFillsTheCallersMatrix()
    {
        var source = Matrix4x4.CreateRotationZ(0.5f) * Matrix4x4.CreateTranslation(1, 2, 3);
        var target = Matrix4x4.Identity;
        Math3D.CopyInto(source, ref target);
        Assert.Equal(source, target);

        var surfaceTarget = Matrix4x4.Identity;
        Math3DUtils.CopyInto(source, ref surfaceTarget);
        Assert.Equal(source, surfaceTarget);
    }
}
