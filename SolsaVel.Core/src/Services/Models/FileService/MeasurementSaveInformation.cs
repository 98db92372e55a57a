/*
 * Holds a saved measurement for Newtonsoft.Json serialization, tagged with a format version.
 */
using Newtonsoft.Json;
using SolsaVel.Core.SkiaLib;
using static SolsaVel.Core.Settings.MeasurementModeOptionSettings;

namespace SolsaVel.Core.Services.Models.FileService;

public class MeasurementSaveInformation
{
	public const int NewestVersion = 1;

	public int Version { get; set; }

	public List<string> SerialsedResults { get; set; }

	/// <summary>
	/// The JSON key stays "BackgroundInformation", so renaming this property does not change saved
	/// files.
	/// </summary>
	[JsonProperty("BackgroundInformation")]
	public BackgroundImage Background { get; set; }

	public ViewInformation ViewInformation { get; set; }

	public VolumeProjectionEnum? VolumeProjectionSelection { get; set; }

    public FloorplanInformation FloorplanInformation { get; set; }
}
