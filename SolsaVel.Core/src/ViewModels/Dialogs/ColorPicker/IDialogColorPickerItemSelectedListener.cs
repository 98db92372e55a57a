/*
 * Exposes the async command that takes the chosen SelectableColor.
 */
using MvvmCross.Commands;

namespace SolsaVel.Core.ViewModels.Dialogs.ColorPicker;

public interface IDialogColorPickerItemSelectedListener
{
    MvxAsyncCommand<SelectableColor> SelectColorCommand { get; }
}
