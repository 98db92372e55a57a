/*
 * Topic of a support request; None is the default value.
 */
namespace SolsaVel.Core.ViewModels.Settings;

public enum SupportCategory
{
    None,
    Measurement,
    Accuracy,
    Device,
    Export,
    Subscription,
    Suggestion,
    Other
}
