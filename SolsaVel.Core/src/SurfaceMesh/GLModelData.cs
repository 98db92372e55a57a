/*
 * Holds triangle-list geometry for rendering and derives the other values from it. Subclasses fill
 * Vertices, three per triangle, either directly or through the surface-list Build, and then call
 * the parameterless Build. That Build computes each missing value in a fixed order: height range,
 * surface area, centre, bounds and size, flat normals, barycentric coordinates carrying a
 * normalised height in W, and colours from that W. It then shifts the vertices so the centre sits
 * at the origin in X and Y. Volumes come from the stored Surfaces, not from the vertices.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Numerics;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using SolsaVel.Core.Extensions;
using SolsaVel.Core.Geometry;
using SolsaVel.Core.Logging;
using SolsaVel.Core.GarneRio.Models;
using SolsaVel.Core.Settings;
using SolsaVel.Core.Utilities;
using BravaFen.Delaunay;
using ZalleVik;
using MvvmCross.ViewModels;
using SkiaSharp;
using WW.Math;
using Color = Microsoft.Maui.Graphics.Color;

namespace SolsaVel.Core.SurfaceMesh;

/// <summary>
/// Encapsulates vertex and triangle information, bounds, vertex tranlation and rebuilding
/// </summary>
public abstract class GLModelData : MvxNotifyPropertyChanged, IGLModelData
{
    /// <summary>
    /// Setting this goes through SetProperty, so bound views get a change notification; none of the
    /// calculations in this class read it.
    /// </summary>
    public Model ModelData { get => _modelData; set => SetProperty(ref _modelData, value); }
    
    /// <summary>
    /// Maps a height in the range -1 to 1 to an RGB colour. In colour mode each side of zero has
    /// two bands split at 0.5. Above zero the bands are GRN with YEL, then YEL with RED. Below zero
    /// they are GRN with SKY, then SKY with BLU. Each band's weight is rescaled to 0..1. Example:
    /// 0.75 is in the upper band, so YEL and RED are blended with weight (0.75 - 0.5) * 2 = 0.5.
    /// </summary>
    public static Vector3 CalculateHeightColour(float normalisedZ, bool allowMidPointColours = true, bool greyscaleMode = false)
    {
        Vector3 start = greyscaleMode ? WHT : RED;
        Vector3 mid = greyscaleMode ? GRY : GRN;
        Vector3 end = greyscaleMode ? BLK : BLU;
        var isAboveZero = normalisedZ >= 0;

        Vector3 gYEL = GRN;
        Vector3 rYELleft = isAboveZero ? YEL : SKY;
        Vector3 rYELright = isAboveZero ? RED : BLU;
        var normalisedZabsolute = Math.Abs(normalisedZ);
        var isBelowCenter = normalisedZabsolute < 0.5f;
        Vector3 mix1green = isBelowCenter ? gYEL : rYELleft;
        Vector3 mix2green = isBelowCenter ? rYELleft : rYELright;

        float blendValue = normalisedZabsolute < 0.5f ? normalisedZabsolute * 2f : (normalisedZabsolute - 0.5f) * 2f;

        // Greyscale, or no mid-point colours, leaves one band per side: the mid colour against the
        // start colour (above zero) or the end colour (below zero), weighted by the absolute
        // height itself.
        if (!allowMidPointColours || greyscaleMode)
        {
            mix1green = mid;
            mix2green = isAboveZero ? start : end;
            blendValue = normalisedZabsolute;
        }

        var blenedColor =
            ColourUtilities.Blend(new[]{mix2green.X, mix2green.Y, mix2green.Z},
                new[]{mix1green.X, mix1green.Y, mix1green.Z}, blendValue);
        return new Vector3(blenedColor[0], blenedColor[1], blenedColor[2]);
    }

    private Model _modelData = new();
    private static readonly Vector3 RED = new(1.0f, 0.101960786f, 0.2509804f);
    private static readonly Vector3 YEL = new(1.0f, 0.9411765f, 0.101960786f);
    private static readonly Vector3 GRN = new(0.23137255f, 1.0f, 0.101960786f);
    private static readonly Vector3 SKY = new(0.3019608f, 1.0f, 1.0f);
    private static readonly Vector3 BLU = new(0.3019608f, 0.3019608f, 1.0f);
    private static readonly Vector3 WHT = new(1.0f, 1.0f, 1.0f);
    private static readonly Vector3 GRY = new(0.5019608f, 0.5019608f, 0.5019608f);
    private static readonly Vector3 BLK = new(0.0f, 0.0f, 0.0f);
    
    public Vector3[] Vertices { get; protected set; }
    public Vector3[] Normals { get; protected set; }
    public Vector3[] Colours { get; protected set; }
    public Vector4[] BarycentricCoords { get; private set; }
    public float Size { get; protected set; }
    public Vector3 Bounds { get; set; }
    public float MaxHeight { get; set; }
    public float MinHeight { get; set; }
    public float SurfaceArea { get; set; }
    public Vector3 Center { get; set; }
    public Exception Error { get; protected set; }

    /// <summary>
    /// Recolours only: the geometry and the W heights stay as built, so switching render mode needs
    /// no rebuild. Colours is left unchanged if no barycentric data exists.
    /// </summary>
    public void Refresh(SurfaceModel.RenderMode mode)
    {
        RenderMode = mode;
        CalculateColours();
    }

    public SurfaceModel.RenderMode RenderMode { get; private set; }
    public List<BravodexSurface> Surfaces { get; private set; }
    protected GLModelData () { }

    /// <summary>
    /// Keeps the surfaces for the volume methods, then joins the triangle points of every surface
    /// that has any into one flat array. Null surfaces and surfaces with no points are skipped. A
    /// null or empty list gives the empty model instead.
    /// </summary>
    protected void Build (SurfaceModel.RenderMode renderMode, List<BravodexSurface> surfaces)
    {
        Surfaces = surfaces;
        RenderMode = renderMode;
        
        if (surfaces == null || !surfaces.Any()) 
        {
            BuildEmptyModel();
            return;
        }
        
        Vertices = surfaces
            .Where(x => x?.TrianglePoints?.Any() == true)
            .SelectMany(x => x.TrianglePoints).ToArray();
        
        Build();
    }

    /// <summary>
    /// Each step runs only while its target still holds its unset value (zero, default or null), so
    /// values a subclass assigns beforehand are kept; a height range or area that is really zero is
    /// just recalculated. The order matters: barycentric coordinates read MinHeight and MaxHeight,
    /// colours read the barycentric W, and centre and bounds are taken before the vertices move.
    /// </summary>
    protected void Build()
    {
        if (Math.Abs(MaxHeight) <= float.Epsilon)
            CalculateMinAndMaxZ();

        if (Math.Abs(SurfaceArea) <= float.Epsilon)
            CalculateSurfaceArea();

        if(Center == default && Vertices?.Any() == true)
            CalculateCenter();

        if(Bounds == default)
            CalculateBounds();

        if(Normals == null)
            CalculateNormals();

        if(BarycentricCoords == null)
            CalculateBarycentricCoords();

        if(Colours == null)
            CalculateColours();

        // Only X and Y are shifted. When Build computes the centre, its Z is zero because
        // CalculateMinAndMax mirrors the Z range.
        if (Vertices != null)
        {
            for(int i = 0; i < Vertices.Length; i++)
            {
                Vertices[i].X -= Center.X;
                Vertices[i].Y -= Center.Y;
            }
        }
    }

    /// <summary>
    /// Calculate volume just using the minimum height
    /// </summary>
    public Volume CalculateVolume() => CalculateVolume(MinHeight);
    /// <summary>
    /// Sums cut, fill and nett volume over every stored surface relative to the given level. An
    /// exception is logged and the totals gathered before it are returned. With no surfaces the
    /// result is an empty Volume.
    /// </summary>
    public Volume CalculateVolume(float level)
    {
        var result = new Volume ();
        
        try
        {
            if (Surfaces is not null && Surfaces.Any())
            {
                foreach (var surface in Surfaces)
                {
                    var volume = surface.CalculateVolume(level, CancellationToken.None);

                    result.CutVolume += volume.CutVolume;
                    result.FillVolume += volume.FillVolume;
                    result.NettVolume += volume.NettVolume;
                }
            }
        }
        catch(Exception ex)
        {
            Logger.Singleton.Error(nameof(GLModelData), $"Error calculating volumes {ex.Message}");
            Logger.Singleton.LogSilentException(ex);
        }

        return result;
    }

    /// <summary>
    /// Same summing as CalculateVolume but on a worker thread, with the token checked before and
    /// after each surface. Cancellation during the loop is logged and the partial totals are
    /// returned. A token that is already cancelled when Task.Run is called makes the await throw
    /// instead.
    /// </summary>
    public async Task<Volume> CalculateVolumeAsync(float level, CancellationToken token)
    {
        var result = new Volume ();
        
        await Task.Run(() =>
        {
            try
            {
                if (Surfaces is not null && Surfaces.Any())
                {
                    foreach (var surface in Surfaces)
                    {
                        token.ThrowIfCancellationRequested();
                        
                        var volume = surface.CalculateVolume(level, token);
                        
                        token.ThrowIfCancellationRequested();

                        result.CutVolume += volume.CutVolume;
                        result.FillVolume += volume.FillVolume;
                        result.NettVolume += volume.NettVolume;
                    }
                }
            }
            catch (OperationCanceledException)
            {
                Logger.Singleton.Warn(nameof(GLModelData), $"Cancelling Volume Calculation");
            }
            catch(Exception ex)
            {
                Logger.Singleton.Error(nameof(GLModelData), $"Error calculating volumes {ex.Message}");
                Logger.Singleton.LogSilentException(ex);
            }
        }, token);

        return result;
    }

    /// <summary>
    /// Searches only the first stored surface for its nett-zero level. It passes the configured
    /// step size and the minimum value of the selected volume unit converted to metres. With no
    /// surfaces, or a token found cancelled when the work starts, an empty Volume is returned.
    /// </summary>
    public async Task<Volume> CalculageNetZeroVolume(CancellationToken token)
    {
        var result = new Volume ();
        
        await Task.Run(() =>
        {
            if (token.IsCancellationRequested) return;
            
            var volumeUnitID = MeasuringUnitsSettings.VolumeId;
            var volumeUnit = Units.FindVolumeWithID(volumeUnitID);
            var measurementMinVal = volumeUnit.ConvertToMeters(volumeUnit.MinimumValue);
            var stepSize = DeveloperSettings.NettZeroCutFillStepSize;
            
            var surface = Surfaces?.FirstOrDefault();

            result = surface?.FindNettZeroCutLevel(token, stepSize, (float)measurementMinVal) ?? new Volume ();
        }, token);

        return result;
    }
    
    /// <summary>
    /// These values make Build skip the centre and bounds steps. With no vertices the normal and
    /// barycentric arrays come out empty and the heights come out zero. Colours is not assigned,
    /// because there is no barycentric data.
    /// </summary>
    protected void BuildEmptyModel()
    {
        Error = null;
        Size = 1.0f;
        Bounds = Vector3.One;
        Vertices = [];
        Center = Vector3.Zero;
        Build();
    }

    private void CalculateMinAndMaxZ ()
    {
        if (Vertices == null || !Vertices.Any())
        {
            MaxHeight = 0;
            MinHeight = 0;
            return;
        }
        
        MaxHeight = Vertices?.Max(x => x.Z) ?? 0;
        MinHeight = Vertices?.Min(x => x.Z) ?? 0;
    }
    
    /// <summary>
    /// Adds onto the current SurfaceArea; Build calls this only while the area is still zero, so
    /// surfaces are not counted twice.
    /// </summary>
    private void CalculateSurfaceArea ()
    {
        if (Surfaces is not null && Surfaces.Any())
        {
            foreach (var surface in Surfaces)
                SurfaceArea += surface.SurfaceArea;
        }
    }

    /// <summary>
    /// Computes one face normal per triangle and copies it to all three vertices, which gives flat
    /// shading. The direction of (B - A) x (C - A) depends on vertex order. Vertices must come in
    /// complete triples.
    /// </summary>
    private void CalculateNormals()
    {
        Normals = new Vector3[Vertices?.Length ?? 0];

        for(int i = 0; i < Normals.Length; i += 3)
        {
            var vertA = Vertices[i];
            var vertB = Vertices[i + 1];
            var vertC = Vertices[i + 2];

            var normal = Vector3.Normalize(Vector3.Cross(vertB - vertA, vertC - vertA));

            Normals[i] = normal;
            Normals[i + 1] = normal;
            Normals[i + 2] = normal;
        }
    }

    private void CalculateColours ()
    {
        if (BarycentricCoords == null || !BarycentricCoords.Any()) return;
        
        Colours = new Vector3[BarycentricCoords.Length];
        var renderMode = RenderMode;
        for(int i = 0; i < Colours.Length; i++)
        {
            var normalisedHieght = BarycentricCoords[i].W;
            
            Colours[i] = CalculateHeightColour(normalisedHieght, true, renderMode.HasFlag(SurfaceModel.RenderMode.Greyscale));
        }
    }

    /// <summary>
    /// Midpoint of the box from CalculateMinAndMax. Because that box's Z range is mirrored, the
    /// centre's Z comes out zero whenever vertices exist.
    /// </summary>
    private void CalculateCenter()
    {
        CalculateMinAndMax(out var min, out var max);

        Center = min + (max - min) / 2;
    }

    /// <summary>
    /// Size is the longest diagonal among the three axis-plane faces of the box. Example: Bounds
    /// (3, 4, 12) gives diagonals 5, about 12.37 and about 12.65, so Size is about 12.65. Bounds.Z
    /// is twice the largest absolute height, not the actual Z extent.
    /// </summary>
    private void CalculateBounds()
    {
        CalculateMinAndMax(out var min, out var max);

        Bounds = max - min;

        var diagonalXY = new Vector2(Bounds.X, Bounds.Y).Length();
        var diagonalXZ = new Vector2(Bounds.X, Bounds.Z).Length();
        var diagonalYZ = new Vector2(Bounds.Y, Bounds.Z).Length();

        Size = Math.Max(diagonalXY, Math.Max(diagonalXZ, diagonalYZ));
    }

    private void CalculateMinAndMax(out Vector3 min, out Vector3 max)
    {
        min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
        max = new Vector3(float.MinValue, float.MinValue, float.MinValue);

        if (Vertices != null)
        {
            foreach (var vert in Vertices)
            {
                if (vert.X < min.X) min.X = vert.X;
                if (vert.Y < min.Y) min.Y = vert.Y;
                if (vert.Z < min.Z) min.Z = vert.Z;

                if (vert.X > max.X) max.X = vert.X;
                if (vert.Y > max.Y) max.Y = vert.Y;
                if (vert.Z > max.Z) max.Z = vert.Z;
            }
        }
        
        // Z is mirrored about zero: heights from -1 to 3 give min.Z of -3 and max.Z of 3. With no
        // vertices, min.Z is still float.MaxValue, so the two ends become plus and minus
        // float.MaxValue.
        var maxAbsZ = Math.Max(Math.Abs(min.Z), Math.Abs(max.Z));
        max.Z = maxAbsZ;
        min.Z = -maxAbsZ;
    }

    /// <summary>
    /// XYZ marks the vertex's corner within its triangle, (1,0,0), (0,1,0) or (0,0,1), by its index
    /// mod 3. W is the height scaled separately on each side. Negative Z divided by |MinHeight|
    /// lands in -1..0, and positive Z divided by MaxHeight lands in 0..1. Example: MinHeight -2 and
    /// MaxHeight 4 give a W of -0.5 for Z -1 and 0.5 for Z 2.
    /// </summary>
    private void CalculateBarycentricCoords()
    {
        BarycentricCoords = new Vector4[Vertices?.Length ?? 0];

        for(int i = 0; i < BarycentricCoords.Length; i++)
        {
            var slot = i % 3;

            var x = slot == 0 ? 1f : 0f;
            var y = slot == 1 ? 1f : 0f;
            var z = slot == 2 ? 1f : 0f;

            var normalisedPosition = 0f;

            if (Vertices[i].Z < 0 && MinHeight < 0)
            {
                normalisedPosition = Vertices[i].Z / Math.Abs(MinHeight);
            }
            else if (Vertices[i].Z > 0 && MaxHeight > 0)
            {
                normalisedPosition = Vertices[i].Z / MaxHeight;
            }

            BarycentricCoords[i] = new Vector4(x, y, z, normalisedPosition);
        }
    }
}
