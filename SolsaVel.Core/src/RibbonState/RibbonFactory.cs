/*
 * Creates a new Ribbon for the given view model on each call.
 */
using SolsaVel.Core.RibbonState.Ribbons;

namespace SolsaVel.Core.RibbonState
{
	public class RibbonFactory : IRibbonFactory
	{
		public Ribbon Create(IRibbonViewModel viewmodel)
		{
			return new Ribbon(viewmodel);
		}
	}
}
