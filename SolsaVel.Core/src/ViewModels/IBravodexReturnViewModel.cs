/*
 * View model that hands back a typed result, with returned and wait-to-fully-close flags.
 */
namespace SolsaVel.Core.ViewModels;

public interface IBravodexReturnViewModel<TResult>
{
    TResult Result { get; }
    bool HasReturned { get; }

    bool WaitToFullyClose { get; }
}
