/*
 * Holds two flags: rebuild, which the constructor requires, and set-start-point, which is false
 * unless passed.
 */
namespace SolsaVel.Core.ViewModels.Measurement
{
	public class ToolsResult
	{
		public bool SetStartPoint { get; private set; }
		public bool RebuildResult { get; private set; } = true;

		public ToolsResult(bool rebuild, bool setStartPoint = false)
		{
			this.RebuildResult = rebuild;
			this.SetStartPoint = setStartPoint;
		}
	}
}
