using System.Numerics;

namespace SolsaVel.Core.SkiaLib.Floorplan
{
    /// <summary>
    /// Holds the room labels of a floor plan.
    /// </summary>
    public interface IRoomLabelController
	{
		/// <summary>
		/// Name starts as an empty string, so a new label never has a null name.
		/// </summary>
		public class LabelInformation
		{
			public Vector2 Centre { get; set; }
			public string Name { get; set; } = string.Empty;
			public int ID { get; set; }
		}

		IList<LabelInformation> RoomLabels { get; set; }

		/// <summary>
		/// Add takes no ID, so the ID must be assigned by the implementation.
		/// </summary>
		void Add(Vector2 point, string name);
		void Replace(LabelInformation label);
		public void Remove(LabelInformation label);
    }
}
