using System.Collections.Generic;
using SolsaVel.Core.Services.Essentials;
using SolsaVel.Core.Services.Models.Target;

namespace SolsaVel.Core.SkiaLib;

/// <summary>
/// Targets and orientation are set separately, so a new compass reading can rotate the targets
/// without a new target list.
/// </summary>
public interface ISkiaTargetRenderer
{
    /// <summary>
    /// Set the targets to render on the screen, with their angles and percentages relative to the center of the screen
    /// </summary>
    public void SetTargets(List<TargetPointInformation> targets);
    /// <summary>
    /// The angle of the device that is changing, will rotate the targets to match
    /// </summary>
    public void OrientationChange(CompassAlignmentData angle);
}
