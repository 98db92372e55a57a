using ZalleVik;
using WW.Cad.Model.Entities;
using WW.Math;

namespace SolsaVel.Core.Extensions
{
    public static class CadExtensions
    {
        /// <summary>
        /// Arrays need at least two elements, or three for Point3D. Each coordinate is converted
        /// through the given unit.
        /// </summary>
        public static Point2D ToPoint2D(this float[] xy, UnitLinear unit) => new Point2D(unit.ConvertDouble(xy[0]), unit.ConvertDouble(xy[1]));

        public static Point2D ToPoint2D(this System.Numerics.Vector2 vector, UnitLinear unit) => new Point2D(unit.ConvertDouble(vector.X), unit.ConvertDouble(vector.Y));

        public static Point3D ToPoint3D(this float[] xyz, UnitLinear unit) => new Point3D(unit.ConvertDouble(xyz[0]), unit.ConvertDouble(xyz[1]), unit.ConvertDouble(xyz[2]));

        /// <summary>
        /// Depth becomes Z and goes through the same unit conversion as X and Y.
        /// </summary>
        public static Point3D ToPoint3D(this System.Numerics.Vector2 vector, UnitLinear unit, float depth = 0) => new Point3D(unit.ConvertDouble(vector.X), unit.ConvertDouble(vector.Y), unit.ConvertDouble(depth));

        public static Point3D ToPoint3D(this System.Numerics.Vector3 vector, UnitLinear unit) => new Point3D(unit.ConvertDouble(vector.X), unit.ConvertDouble(vector.Y), unit.ConvertDouble(vector.Z));

        /// <summary>
        /// Parses a string as EntityColor.
        /// </summary>
        /// <param name="color">This method tries to parse color strings of the format #RRGGBB and #AARRGGBB. The # can be omitted.</param>
        /// <returns>A parsed EntityCollor object or null if the string cannot be parsed.</returns>
        public static EntityColor? TryParseToEntityColor(this string color)
        {
            if (string.IsNullOrEmpty(color))
                return null;

            try
            {
                // remove # value (if exists) as we just want a hex code
                color = color.Replace("#", string.Empty);

                // The check admits lengths 6, 7 and 8, so 7 digits pass it as well.
                if (color.Length < 6 || color.Length > 8)
                    return null;

                // Eight digits above 7FFFFFFF wrap into a negative Int32, e.g. "FFFFFFFF" gives
                // -1.
                var numRepresentation = System.Convert.ToInt32(color, 16);
                return EntityColor.CreateFromRgb(numRepresentation);
            }
            catch
            {
                // if anything goes wrong just return null
                return null;
            }
        }
    }
}
