/*
 * Created by BaseSkiaViewModelParameter.FromCoach; it adds no members to its base.
 */
namespace SolsaVel.Core.ViewModels
{
    public class CoachSkiaViewModelParameter : BaseSkiaViewModelParameter
    {
    }
}
