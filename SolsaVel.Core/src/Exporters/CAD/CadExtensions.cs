/*
 * Helpers for CAD layer names and layers. One turns an arbitrary string into a usable layer name,
 * three build derived layer names by appending a fixed suffix, and one returns a named layer from
 * a model, adding it first if it is missing.
 */
using System.Linq;
using WW.Cad.Model;
using WW.Cad.Model.Tables;

namespace SolsaVel.Core.Exporters.CAD
{
    internal static class CadExtensions
    {
        /// <summary>
        /// A null name throws at the Length check. Truncation to 255 runs before the characters are
        /// removed, so the result can be shorter. For example, "a&lt;b" becomes "ab", and a name
        /// made only of removed characters, such as "&lt;&gt;", becomes "Layer 0".
        /// </summary>
        public static string SanitiseLayerName(this string name, int fallBackIndex = 0)
        {
            if (name.Length > 255)
            {
                name = name.Substring(0, 255);
            }

            // trim disallowed characters
            // https://ezdxf.readthedocs.io/en/stable/dxfinternals/layertables.html
            foreach (var c in new string[] { "<", ">", "/", "\\", "\"", ":", ";", "?", "*", "|", "=", "‘", "`", ",", })
            {
                name = name.Replace(c, string.Empty);
            }

            if (string.IsNullOrEmpty(name))
            {
                name = $"Layer {fallBackIndex}";
            }

            return name;
        }

        public static string PoiLayerName(this string layer)
        {
            return $"{layer} (POI)";
        }

        public static string IgnorePointsLayerName(this string layer)
        {
            return $"{layer} (Ignored Points)";
        }

        public static string RadiiLayerName(this string layer)
        {
            return $"{layer} (ArcRadii)";
        }

        /// <summary>
        /// The layer is added only when no existing name matches exactly. An existing layer keeps
        /// its own line weight, and lineWeight is then ignored.
        /// </summary>
        public static DxfLayer EnsureLayerExists(this DxfModel model, string layer, short lineWeight)
        {
            if (model.Layers.All(x => x.Name != layer))
            {
                model.Layers.Add(new DxfLayer(layer)
                {
                    LineWeight = lineWeight,
                });
            }

            return model.Layers[layer];
        }
    }
}
