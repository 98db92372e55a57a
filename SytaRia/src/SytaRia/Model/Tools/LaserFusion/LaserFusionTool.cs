/*
 * Supplies the ITool name and a fixed priority of 2000 for this partial tool class.
 */
using System.Numerics;
using System.Runtime.CompilerServices;
using SytaRia.Model.Enums;
using SytaRia.Model.Outputs;
using SytaRia.Model.Outputs.Walls;
using SytaRia.Model.Tools;

namespace SytaRia.Model.Tools.LaserFusion;

public partial class LaserFusionTool : ITool
{
    public string Name => "Laser Fusion";
    public int Priority => 2000;
}
