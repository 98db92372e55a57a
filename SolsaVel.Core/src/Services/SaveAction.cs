/*
 * The choices a save prompt returns: cancel, save, or continue without saving.
 */
namespace SolsaVel.Core.Services
{
    public enum SaveAction
    {
        Cancel,
        Save,
        ContinueWithoutSaving
    }
}
