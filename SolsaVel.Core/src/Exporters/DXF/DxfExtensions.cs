/*
 * Helpers for the DXF exporter. Layer names are cut to 255 characters and stripped of characters
 * DXF does not accept, and hex colour strings become integers. Derived layer names get fixed
 * suffixes, and a layer is added to a file only when no layer with that name already exists.
 */
using IxMilia.Dxf;

namespace SolsaVel.Core.Exporters.DXF
{
	internal static class DxfExtensions
	{
		public static string SanitiseLayerName(this string name, int fallBackIndex = 0)
		{
			//https://documentation.help/AutoCAD/AutoCAD_2023/AutoCAD/Files/GUID-1F184363-5243-4F9A-B3C5-360B80381332.htm
			if (name.Length > 255) name = name.Substring(0, 255);
			// we need to replace "=" with something else because it's not valid for layer names
			var invalidChars = new[] { "<", ">", "/", "\\", @"""", ":", ";", "?", "*", "|", "=", "‘", "`", "," };
			foreach (var invalidChar in invalidChars)
				name = name.Replace(invalidChar, string.Empty);

			// If stripping leaves nothing (for example "<>"), the name becomes "Layer 0" with the
			// default index.
			if (string.IsNullOrEmpty(name)) name = $"Layer {fallBackIndex}";

			return name;
		}

		public static int? TryParseToColor(this string colour)
		{
			if (string.IsNullOrEmpty(colour))
				return null;

			try
			{
				// notice that we must replace the "#" here
				colour = colour.Replace("#", string.Empty);

				// 6 is for RGB and 8 for RGBA
				if (colour.Length < 6 || colour.Length > 8)
					return null;

				// "#FF8000" becomes "FF8000" and parses to 16744448; a non-hex character makes
				// Convert throw, which the catch turns into null.
				return Convert.ToInt32(colour, 16);
			}
			catch
			{
				return null;
			}
		}

		public static string PoiLayerName(this string layer) => layer + " (POI)";

		public static string IgnorePointsLayerName(this string layer) => layer + " (Ignored Points)";

		public static string RadiiLayerName(this string layer) => layer + " (ArcRadii)";

		public static DxfLayer EnsureLayerExists(this DxfFile file, string layer, short lineWeight)
		{
			if (file.Layers.All(x => x.Name != layer))
				file.Layers.Add(new DxfLayer(layer)
				{
					LineWeight = new DxfLineWeight { Value = lineWeight }
				});

			// The exact-name lookup returns either the layer just added or the one already
			// present, and an existing layer keeps its own line weight.
			return file.Layers.FirstOrDefault(x => x.Name == layer);
		}
	}
}
