// The head's dialogs: each shown dialog waits for the user's choice. The open ones are kept here (the last is on top)
// for the screen to read and answer; back or the close icon dismisses one (button -1).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross;
using MvvmCross.Navigation;
using SkiaSharp;
using SolsaVel.Core.Services;
using SolsaVel.Core.Strings;
using SolsaVel.Core.ViewModels.Dialogs;
using SolsaVel.Core.ViewModels.Dialogs.ColorPicker;
using SolsaVel.Core.ViewModels.Settings;

namespace SolsaVel.Droid.Services
{
    public class DialogService : IDialogService
    {
        public class Dialog
        {
            string _text;
            public string Title { get; init; }
            public string Message { get; init; }
            public string[] Buttons { get; init; }
            public string CheckBox { get; init; }
            public bool Checked { get; set; }
            public int MaxLength { get; init; }
            public string Error { get; private set; }
            // Null when the dialog has no text field; typing past MaxLength is cut, as the field's max length does.
            public string Text { get => _text; set => _text = MaxLength > 0 && value?.Length > MaxLength ? value[..MaxLength] : value; }
            internal Func<string, string> Validate;
            internal readonly TaskCompletionSource<int> Choice = new(TaskCreationOptions.RunContinuationsAsynchronously);

            // The first button of a text dialog is refused while the text is invalid: the dialog stays open showing the error.
            public bool Press(int button)
            {
                Error = button == 0 ? Validate?.Invoke(Text) : null;
                return Error == null && Choice.TrySetResult(button);
            }
        }

        readonly List<Dialog> _open = new();
        readonly Dictionary<int, Dialog> _constant = new();
        int _lastConstantId;
        bool _blocked;

        public Dialog Current { get { lock (_open) return _open.LastOrDefault(); } }
        public IReadOnlyList<Dialog> ConstantMessages { get { lock (_constant) return _constant.Values.Where(d => d != null).ToList(); } }

        async Task<int> Show(Dialog dialog)
        {
            if (_blocked) return -1;
            lock (_open) _open.Add(dialog);
            try { return await dialog.Choice.Task; }
            finally { lock (_open) _open.Remove(dialog); }
        }

        public Task BlockAndAwaitActiveDialogs()
        {
            _blocked = true;
            lock (_open) return Task.WhenAll(_open.Select(d => d.Choice.Task));
        }

        public void EnableDialogs() => _blocked = false;

        public async Task<SelectableColor> ShowColorPicker(SelectableColor defaultColor, SelectableColor previousColor, string name)
        {
            // The swatches are the default colour and transparent; the first button takes the colour typed as hex.
            var dialog = new Dialog { Title = name, Buttons = new[] { Localisation.Ok, defaultColor?.MainColour, SelectableColor.Transparent.MainColour, Localisation.Cancel_key }, Text = previousColor?.MainColour ?? "" };
            dialog.Validate = text => SKColor.TryParse(text, out _) ? null : text;
            return await Show(dialog) switch { 0 => new SelectableColor(dialog.Text), 1 => defaultColor, 2 => SelectableColor.Transparent, _ => null };
        }

        public async Task<bool> ShowOptionsAsync(string title, string message, (string text, Func<Task> action) actionOne, ButtonStyle styleOne = ButtonStyle.Neutral,
            DialogIcon icon = DialogIcon.None, (string text, Func<Task> action)? actionTwo = null, ButtonStyle styleTwo = ButtonStyle.Neutral,
            (string text, Func<Task> action)? actionThree = null, ButtonStyle styleThree = ButtonStyle.Neutral, (string text, Func<bool, Task> action)? checkBoxOptionAction = null,
            Orientation orientation = Orientation.Vertical, bool showCloseIcon = false, Func<Task> optionalCancelAction = null)
        {
            var actions = new[] { actionOne, actionTwo, actionThree }.Where(a => a != null).Select(a => a.Value).ToList();
            var dialog = new Dialog { Title = title, Message = message, Buttons = actions.Select(a => a.text).ToArray(), CheckBox = checkBoxOptionAction?.text };
            int button = await Show(dialog);
            if (button < 0)
            {
                await (optionalCancelAction?.Invoke() ?? Task.CompletedTask);
                return false;
            }
            if (checkBoxOptionAction != null) await checkBoxOptionAction.Value.action(dialog.Checked);
            await (actions[button].action?.Invoke() ?? Task.CompletedTask);
            return true;
        }

        public async Task<bool> ShowConfirmationCancelAsync(string title, string message, string confirmationText, string cancelText, DialogIcon icon = DialogIcon.None,
            Func<Task> confirmationAction = null, Func<Task> cancelAction = null, Orientation orientation = Orientation.Vertical, bool showCloseIcon = false,
            ButtonStyle confirmationButtonStyle = ButtonStyle.Positive)
        {
            bool confirmed = await Show(new Dialog { Title = title, Message = message, Buttons = new[] { confirmationText, cancelText } }) == 0;
            await ((confirmed ? confirmationAction : cancelAction)?.Invoke() ?? Task.CompletedTask);
            return confirmed;
        }

        public async Task<bool> ShowOkAsync(string title, string message, DialogIcon icon = DialogIcon.None, Orientation orientation = Orientation.Vertical, bool showCloseIcon = false)
            => await Show(new Dialog { Title = title, Message = message, Buttons = new[] { Localisation.Ok } }) == 0;

        // Digit and decimal fields take numbers only, and a minus sign only where negatives are allowed.
        public async Task<string> ShowInput(string title, string message, string inputHint, string positiveButton, string negativeButton, int character_limit = -1,
            string currentValue = "", List<string> invalidValues = null, string errorMessage = "", InputType inputType = InputType.Text, bool canBeNegative = false, bool showCloseIcon = false)
        {
            var dialog = new Dialog { Title = title, Message = message ?? inputHint, Buttons = new[] { positiveButton, negativeButton }, MaxLength = character_limit, Text = currentValue ?? "" };
            dialog.Validate = text => invalidValues?.Contains(text) == true || inputType != InputType.Text
                && (!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var value) || inputType == InputType.Digit && value % 1 != 0 || !canBeNegative && value < 0)
                ? errorMessage ?? "" : null;
            return await Show(dialog) == 0 ? dialog.Text : null;
        }

        public Task<string> ShowUnitUpdateInput(string title, string currentValue = "")
            => ShowInput(title, null, null, Localisation.Ok, Localisation.Cancel_key, currentValue: currentValue, inputType: InputType.Decimal, canBeNegative: true);

        public async Task<T> ShowPicker<T>(string title, string message, List<T> options, T currentSelection, Func<T, string> displayStringFunction)
        {
            int button = await Show(new Dialog { Title = title, Message = message, Buttons = options.Select(displayStringFunction).ToArray() });
            return button >= 0 ? options[button] : currentSelection;
        }

        public async Task ShowInformationDialog(string title, string message, SupportCategory supportCategory)
        {
            if (await Show(new Dialog { Title = title, Message = message, Buttons = new[] { Localisation.Ok, Localisation.Settings_Title_Contact_Support } }) == 1)
                await Mvx.IoCProvider.Resolve<IMvxNavigationService>().Navigate<SupportEmailViewModel, SupportCategory>(supportCategory);
        }

        // A constant message stays on screen, without buttons, until removed; it is shown only when showMessageFunc answers true.
        public int SetupConstantMessage(string title, string message, DialogIcon icon, Func<Task<bool>> showMessageFunc)
        {
            int id;
            lock (_constant) _constant[id = ++_lastConstantId] = null;
            _ = Task.Run(async () =>
            {
                if (await showMessageFunc())
                    lock (_constant) if (_constant.ContainsKey(id)) _constant[id] = new Dialog { Title = title, Message = message, Buttons = Array.Empty<string>() };
            });
            return id;
        }

        public bool RemoveConstantMessage(int id)
        {
            lock (_constant) return _constant.Remove(id);
        }

        public Task<bool> RemoveConstantMessageAsync(int id) => Task.FromResult(RemoveConstantMessage(id));
    }
}
