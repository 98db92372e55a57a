/*
 * Dialog option enums and the dialog service contract. DialogIcon.None, InputType.Text and
 * ButtonStyle.Positive are 0 and therefore the defaults of their enums. IDialogService shows
 * colour picker, option, confirmation, OK, input, picker and information dialogs asynchronously,
 * and manages constant messages by int id.
 */
using SolsaVel.Core.ViewModels.Dialogs;
using SolsaVel.Core.ViewModels.Dialogs.ColorPicker;
using SolsaVel.Core.ViewModels.Settings;

namespace SolsaVel.Core.Services;

public enum DialogIcon
{
    None,
    Information,
    Bluetooth,
    DeleteImage,
    ResetImage,
    Internet,
    Error
}

public enum InputType
{
    Text,
    Digit,
    Decimal
}

public enum ButtonStyle
{
    Positive,
    Neutral,
    Negative,
    Cancel
}

public interface IDialogService
{
    Task BlockAndAwaitActiveDialogs();
    void EnableDialogs();
    Task<SelectableColor> ShowColorPicker(SelectableColor defaultColor, SelectableColor previousColor, string name);
    /// <summary>
    /// The first button is required and the second and third are nullable tuples, each pairing a
    /// label with an async action and a ButtonStyle that defaults to Neutral. The optional checkbox
    /// tuple's action receives a bool. optionalCancelAction defaults to null.
    /// </summary>
    Task<bool> ShowOptionsAsync(
        string title,
        string message,
        (string text, Func<Task> action) actionOne,
        ButtonStyle styleOne = ButtonStyle.Neutral,
        DialogIcon icon = DialogIcon.None,
        (string text, Func<Task> action)? actionTwo = null,
        ButtonStyle styleTwo = ButtonStyle.Neutral,
        (string text, Func<Task> action)? actionThree = null,
        ButtonStyle styleThree = ButtonStyle.Neutral,
        (string text, Func<bool, Task> action)? checkBoxOptionAction = null,
        Orientation orientation = Orientation.Vertical,
        bool showCloseIcon = false,
        Func<Task> optionalCancelAction = null
    );
    /// <summary>
    /// Both actions default to null. The confirmation button's style defaults to Positive.
    /// </summary>
    Task<bool> ShowConfirmationCancelAsync(
        string title,
        string message,
        string confirmationText,
        string cancelText,
        DialogIcon icon = DialogIcon.None,
        Func<Task> confirmationAction = null,
        Func<Task> cancelAction = null,
        Orientation orientation = Orientation.Vertical,
        bool showCloseIcon = false,
        ButtonStyle confirmationButtonStyle = ButtonStyle.Positive
    );
    Task<bool> ShowOkAsync(
        string title,
        string message,
        DialogIcon icon = DialogIcon.None,
        Orientation orientation = Orientation.Vertical,
        bool showCloseIcon = false
    );
    /// <summary>
    /// character_limit defaults to -1 and currentValue to an empty string. invalidValues is null by
    /// default, with errorMessage beside it. inputType chooses Text, Digit or Decimal, and
    /// canBeNegative defaults to false.
    /// </summary>
    Task<string> ShowInput(
        string title,
        string message,
        string inputHint,
        string positiveButton,
        string negativeButton,
        int character_limit = -1,
        string currentValue = "",
        List<string> invalidValues = null,
        string errorMessage = "",
        InputType inputType = InputType.Text,
        bool canBeNegative = false,
        bool showCloseIcon = false
    );
    Task<string> ShowUnitUpdateInput(string title, string currentValue = "");
    /// <summary>
    /// Generic picker in which displayStringFunction turns each option of type T into a string.
    /// </summary>
    Task<T> ShowPicker<T>(string title, string message, List<T> options, T currentSelection, Func<T, string> displayStringFunction);
    Task ShowInformationDialog(string title, string message, SupportCategory supportCategory);
    /// <summary>
    /// Registers a message together with a Func&lt;Task&lt;bool&gt;&gt; and returns an int. The id
    /// parameter of RemoveConstantMessage and RemoveConstantMessageAsync takes that value.
    /// </summary>
    int SetupConstantMessage(string title, string message, DialogIcon icon, Func<Task<bool>> showMessageFunc);
    bool RemoveConstantMessage(int id);
    Task<bool> RemoveConstantMessageAsync(int id);
}
