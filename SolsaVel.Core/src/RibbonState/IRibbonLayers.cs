/*
 * Layers ribbon contract with one asynchronous command that shows the layers.
 */
namespace SolsaVel.Core.RibbonState
{
    public interface IRibbonLayers : IRibbonViewModel
    {
        Task OnShowLayersCommand();
    }
}
