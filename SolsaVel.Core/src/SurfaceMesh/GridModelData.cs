/*
 * Builds a reference box around a mesh as triangle lists: a 6 by 6 grid floor at the bottom and
 * four gridded walls. The box is sized from the source mesh's Size and centred on the origin. The
 * constructor generates the vertices and then runs the inherited Build, which derives normals,
 * heights and colours from them. With a full bounding box the walls are as tall as the box is
 * wide. Otherwise the wall height is cut down to the mesh's largest absolute height plus a margin.
 * Subclasses can replace the geometry by overriding GenerateModel.
 */
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using SolsaVel.Core.Settings;

namespace SolsaVel.Core.SurfaceMesh;

/// <summary>
/// Constructs vertex and triangle data, translated to center in <c>Build</c> method
/// </summary>
public class GridModelData : GLModelData
{
    /// <summary>
    /// True builds a cube; false lets GenerateModel cut down the wall height. It is set in the
    /// constructor before GenerateModel reads it.
    /// </summary>
    private bool _fullBoundingBox = true;
    
    /// <summary>
    /// A missing source, or one without vertices, gives the empty model and no grid.
    /// </summary>
    public GridModelData(IGLModelData fromMesh, bool squareBoundingBox = true)
    {
        if (fromMesh == null || fromMesh.Vertices is null || !fromMesh.Vertices.Any())
        {
            BuildEmptyModel();
            return; 
        }

        _fullBoundingBox = squareBoundingBox;
        GenerateModel(fromMesh);
        Build();
    }
    
    protected virtual void GenerateModel(IGLModelData fromMesh)
    {
        float size = fromMesh.Size;
        Vector3 center = Vector3.Zero;
        Center = center;

        const int gridSize = 6;

        // Diagonal of the size-by-size footprint. Build later recomputes Size from the generated
        // vertices. Since the height never exceeds size, the XY diagonal is the longest face
        // diagonal, so the recomputed value equals this one.
        Size = (float)System.Math.Sqrt((size * size) + (size * size));
        float single = size / gridSize;
        float halfsize = size / 2;
        // Margin in metres, chosen by whether metric units are selected. It serves as the minimum
        // height and is also added on top of the mesh's largest absolute height.
        var perimenterTruncatePoint = MeasuringUnitsSettings.MetricSelected ? 5.0f : 4.572f;

        // truncate the grid to the model height
        float height = _fullBoundingBox 
            ? size 
            : System.Math.Min(size, ((System.Math.Max(perimenterTruncatePoint, fromMesh.Vertices.Max(x => System.Math.Abs(x.Z))) + perimenterTruncatePoint))*2);
        
        // The cut-down height is min(size, (max(margin, maxAbsZ) + margin) * 2). Each half of it
        // is split into divZ whole rows of ySing plus a remainder zAdd. Example: size 60, metric
        // margin 5 and maxAbsZ 10 give a height of min(60, 30) = 30, ySing 10 and div 1.5, so divZ
        // is 1 and zAdd is 5. The full box uses three rows of size / 6 per half and no remainder.
        int divZ = gridSize / 2;
        float zAdd = 0;
        float ySing = height / gridSize;
        if (!_fullBoundingBox)
        {
            ySing = single;
            float div = (height / 2) / (ySing);
            divZ = (int)div;
            zAdd = (div % 1) * ySing;
        }
        
        var vertices = new List<Vector3>();
        
        float lastX = center.X - halfsize;
        float lastY = center.Y - halfsize;
        // The floor sits at minus half the height: -(1 * 10 + 5) = -15 in the example, or -size /
        // 2 for the full box.
        float lastZ = center.Z - ((divZ * ySing) + zAdd);
        
        // flat
        for (int i = 0; i < gridSize; i++)
        {
            lastX = center.X - halfsize;
            
            for (int j = 0; j < gridSize; j++)
            {
                // Two triangles per cell, six vertices, all at the floor Z; the 36 cells give 216
                // floor vertices.
                vertices.Add(new Vector3(lastX + single, lastY + single, lastZ));
                vertices.Add(new Vector3(lastX, lastY + single, lastZ));
                vertices.Add(new Vector3(lastX, lastY, lastZ));
                
                vertices.Add(new Vector3(lastX, lastY, lastZ));
                vertices.Add(new Vector3(lastX + single, lastY, lastZ));
                vertices.Add(new Vector3(lastX + single, lastY + single, lastZ));
                lastX += single;
            }

            lastY += single;
        }
        
        
        // A non-zero remainder adds one short row per half. In the example the rows run from 0 to
        // 10 and from 10 to 15 above zero, mirrored below.
        int verticalDivs = divZ ;
        if (zAdd > 0) verticalDivs++;
        
        float startTL_Z = center.Z;
        float startBL_Z = center.Z;
        float zTopAdjust = 0;
        float zBottomAdjust = 0;
        
        float last_Y_topColumn = startTL_Z;
        float last_Y_bottomColumn = startBL_Z;


        // Each wall grows outward from Z = 0 in both directions at once. For each row and each Y
        // cell it adds a quad above zero (top column) and a mirrored quad below it (bottom
        // column), 12 vertices in all. This first wall lies at X = -halfsize.
        for (int j = 0; j < verticalDivs; j++) // iterates down the Z axis
        {
            // verticalDivs differs from divZ only when a remainder row was added, so only then
            // does the final row use zAdd instead of ySing.
            zTopAdjust = j == (verticalDivs - 1) && verticalDivs != divZ ? zAdd : ySing;
            zBottomAdjust = j == (verticalDivs - 1) && verticalDivs != divZ ? zAdd : ySing;
            
            lastY = center.Y-halfsize;
            
            for (int i = 0; i < gridSize; i++) // iterates across the Y axis
            {
                vertices.Add(new Vector3(center.X-halfsize, lastY + single, last_Y_topColumn+zTopAdjust));
                vertices.Add(new Vector3(center.X-halfsize, lastY, last_Y_topColumn+zTopAdjust));
                vertices.Add(new Vector3(center.X-halfsize, lastY, last_Y_topColumn));
                vertices.Add(new Vector3(center.X-halfsize, lastY, last_Y_topColumn));
                vertices.Add(new Vector3(center.X-halfsize, lastY + single, last_Y_topColumn));
                vertices.Add(new Vector3(center.X-halfsize, lastY + single, last_Y_topColumn+zTopAdjust));
                
                vertices.Add(new Vector3(center.X-halfsize, lastY, last_Y_bottomColumn));
                vertices.Add(new Vector3(center.X-halfsize, lastY, last_Y_bottomColumn-zBottomAdjust));
                vertices.Add(new Vector3(center.X-halfsize, lastY + single, last_Y_bottomColumn-zBottomAdjust));
                vertices.Add(new Vector3(center.X-halfsize, lastY + single, last_Y_bottomColumn-zBottomAdjust));
                vertices.Add(new Vector3(center.X-halfsize, lastY + single, last_Y_bottomColumn));
                vertices.Add(new Vector3(center.X-halfsize, lastY, last_Y_bottomColumn));
                lastY += single;
            }
            
            last_Y_topColumn += zTopAdjust;
            last_Y_bottomColumn -= zBottomAdjust;
        }
        
        
        
        // The Z cursors are reset for each wall so that every wall starts again at Z = 0. This
        // wall lies at X = +halfsize, and its vertex order is the reverse of the first wall's,
        // which flips the normals that CalculateNormals derives.
        last_Y_topColumn = startTL_Z;
        last_Y_bottomColumn = startBL_Z;
        
        for (int j = 0; j < verticalDivs; j++) // iterates down the Z axis
        {
            zTopAdjust = j == (verticalDivs - 1) && verticalDivs != divZ ? zAdd : ySing;
            zBottomAdjust = j == (verticalDivs - 1) && verticalDivs != divZ ? zAdd : ySing;
            
            lastY = center.Y-halfsize;

            for (int i = 0; i < gridSize; i++) // iterates across the Y axis
            {
                vertices.Add(new Vector3 ( center.X+halfsize, lastY, last_Y_topColumn ));
                vertices.Add(new Vector3 ( center.X+halfsize, lastY, last_Y_topColumn+zTopAdjust ));
                vertices.Add(new Vector3 ( center.X+halfsize, lastY + single, last_Y_topColumn+zTopAdjust ));
                vertices.Add(new Vector3 ( center.X+halfsize, lastY + single, last_Y_topColumn+zTopAdjust ));
                vertices.Add(new Vector3 ( center.X+halfsize, lastY + single, last_Y_topColumn ));
                vertices.Add(new Vector3 ( center.X+halfsize, lastY, last_Y_topColumn ));
                
                vertices.Add(new Vector3 ( center.X+halfsize, lastY + single , last_Y_bottomColumn - zBottomAdjust ));
                vertices.Add(new Vector3 ( center.X+halfsize, lastY, last_Y_bottomColumn - zBottomAdjust ));
                vertices.Add(new Vector3 ( center.X+halfsize, lastY, last_Y_bottomColumn ));
                vertices.Add(new Vector3 ( center.X+halfsize, lastY, last_Y_bottomColumn ));
                vertices.Add(new Vector3 ( center.X+halfsize, lastY+single, last_Y_bottomColumn ));
                vertices.Add(new Vector3 ( center.X+halfsize, lastY + single , last_Y_bottomColumn - zBottomAdjust ));
                lastY += single;
            }
            
            last_Y_topColumn += zTopAdjust;
            last_Y_bottomColumn -= zBottomAdjust;
        }
        
        
        // The walls at Y = -halfsize and Y = +halfsize use the same loop, but here lastY runs
        // along X: it is the first component of each vertex, while the second component is fixed.
        // Starting it from center.Y works because both centre coordinates are zero here.
        last_Y_topColumn = startTL_Z;
        last_Y_bottomColumn = startBL_Z;
        
        for (int j = 0; j < verticalDivs; j++) // iterates down the Z axis
        {
            zTopAdjust = j == (verticalDivs - 1) && verticalDivs != divZ ? zAdd : ySing;
            zBottomAdjust = j == (verticalDivs - 1) && verticalDivs != divZ ? zAdd : ySing;
            
            lastY = center.Y-halfsize;
            

            for (int i = 0; i < gridSize; i++) // iterates across the Y axis
            {
                vertices.Add(new Vector3 ( lastY, center.Y-halfsize, last_Y_topColumn ));
                vertices.Add(new Vector3 ( lastY, center.Y-halfsize, last_Y_topColumn+zTopAdjust ));
                vertices.Add(new Vector3 ( lastY + single, center.Y-halfsize, last_Y_topColumn+zTopAdjust ));
                vertices.Add(new Vector3 ( lastY + single, center.Y-halfsize, last_Y_topColumn+zTopAdjust ));
                vertices.Add(new Vector3 ( lastY + single, center.Y-halfsize, last_Y_topColumn ));
                vertices.Add(new Vector3 ( lastY, center.Y-halfsize, last_Y_topColumn ));
                
                vertices.Add(new Vector3 ( lastY + single , center.Y-halfsize, last_Y_bottomColumn - zBottomAdjust ));
                vertices.Add(new Vector3 ( lastY, center.Y-halfsize, last_Y_bottomColumn - zBottomAdjust ));
                vertices.Add(new Vector3 ( lastY, center.Y-halfsize, last_Y_bottomColumn ));
                vertices.Add(new Vector3 ( lastY, center.Y-halfsize, last_Y_bottomColumn ));
                vertices.Add(new Vector3 ( lastY + single, center.Y-halfsize, last_Y_bottomColumn ));
                vertices.Add(new Vector3 ( lastY + single , center.Y-halfsize, last_Y_bottomColumn - zBottomAdjust ));
                lastY += single;
            }
            
            last_Y_topColumn += zTopAdjust;
            last_Y_bottomColumn -= zBottomAdjust;
        }
        
        
        // Wall at Y = +halfsize, with its vertex order the reverse of the Y = -halfsize wall's.
        last_Y_topColumn = startTL_Z;
        last_Y_bottomColumn = startBL_Z;
        
        for (int j = 0; j < verticalDivs; j++) // iterates down the Z axis
        {
            zTopAdjust = j == (verticalDivs - 1) && verticalDivs != divZ ? zAdd : ySing;
            zBottomAdjust = j == (verticalDivs - 1) && verticalDivs != divZ ? zAdd : ySing;
            
            lastY = center.Y-halfsize;

            for (int i = 0; i < gridSize; i++) // iterates across the Y axis
            {
                vertices.Add(new Vector3 ( lastY + single, center.Y+halfsize, last_Y_topColumn+zTopAdjust ));
                vertices.Add(new Vector3 ( lastY, center.Y+halfsize, last_Y_topColumn+zTopAdjust ));
                vertices.Add(new Vector3 ( lastY, center.Y+halfsize, last_Y_topColumn ));
                vertices.Add(new Vector3 ( lastY, center.Y+halfsize, last_Y_topColumn ));
                vertices.Add(new Vector3 ( lastY + single, center.Y+halfsize, last_Y_topColumn ));
                vertices.Add(new Vector3 ( lastY + single, center.Y+halfsize, last_Y_topColumn+zTopAdjust ));
                
                vertices.Add(new Vector3 ( lastY, center.Y+halfsize, last_Y_bottomColumn ));
                vertices.Add(new Vector3 ( lastY, center.Y+halfsize, last_Y_bottomColumn - zBottomAdjust ));
                vertices.Add(new Vector3 ( lastY + single, center.Y+halfsize, last_Y_bottomColumn - zBottomAdjust ));
                vertices.Add(new Vector3 ( lastY + single, center.Y+halfsize, last_Y_bottomColumn - zBottomAdjust ));
                vertices.Add(new Vector3 ( lastY + single, center.Y+halfsize, last_Y_bottomColumn ));
                vertices.Add(new Vector3 ( lastY, center.Y+halfsize, last_Y_bottomColumn ));
                lastY += single;
            }
            
            last_Y_topColumn += zTopAdjust;
            last_Y_bottomColumn -= zBottomAdjust;
        }

        // Full-box total: 216 floor vertices plus 4 walls × 6 cells × 3 rows × 12 = 864 wall
        // vertices, so 1080 vertices or 360 triangles. There is no top face.
        Vertices = vertices.ToArray();
    }
}
