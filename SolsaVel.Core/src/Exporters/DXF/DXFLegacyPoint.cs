using System.Collections.Generic;
using System.Diagnostics;
using IxMilia.Dxf;
using IxMilia.Dxf.Entities;

namespace SolsaVel.Core.Exporters.DXF
{
    /// <summary>
    /// Intended to fix a bug in  the legacy version of ixmilia DXF assembly where DxfPoints are exported
    /// as a <see cref="DxfLine"/> of length 1, this causes issues when viewing the file in Trimble CAM. The
    /// new version fixes this by exporting as a legitimate <see cref="DxfPoint"/> but the interface for this
    /// assembly is different so it can't be swapped out. There is also an issue that width and lines have different
    /// length units in the new version, and there seems to be no correct default value for width.
    /// https://github.com/ixmilia/dxf/issues/21
    /// </summary>
    public class DXFLegacyPoint : DxfEntity
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private DxfPoint Point;

        public DXFLegacyPoint(DxfPoint point) => Point = point;

        /// <summary>
        /// Reporting Point makes the entity write out as a POINT record rather than as a line.
        /// </summary>
        public override DxfEntityType EntityType => DxfEntityType.Point;

        /// <summary>
        /// The extents are just the single point.
        /// </summary>
        protected override IEnumerable<DxfPoint> GetExtentsPoints()
        {
            var points = new DxfPoint[]
            {
                Point,
            };
            return points;
        }

        /// <summary>
        /// The base pairs go first, then the AcDbPoint subclass marker, which must come before the
        /// coordinates. Codes 10, 20 and 30 carry X, Y and Z. No width or thickness is written.
        /// </summary>
        protected override void AddValuePairs(List<DxfCodePair> pairs, DxfAcadVersion version, bool outputHandles, bool writeXData)
        {
            base.AddValuePairs(pairs, version, outputHandles, writeXData);
            pairs.Add(new DxfCodePair(100, "AcDbPoint"));
            pairs.Add(new DxfCodePair(10, Point.X));
            pairs.Add(new DxfCodePair(20, Point.Y));
            pairs.Add(new DxfCodePair(30, Point.Z));
        }
    }
}
