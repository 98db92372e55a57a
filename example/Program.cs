// Plays Android and the screen for the app in 003: creates its Application as Android does, runs the app start (and the start
// screen's startup command, as its view does on create), then reads typed lines from stdin or a script file and acts on the
// screen on top: show, do NAME [ARG], set NAME VALUE, press BUTTON, back, draw FILE.png [W H], quit.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Android.Runtime;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Presenters;
using MvvmCross.ViewModels;
using SkiaSharp;
using SolsaVel.Core.Services;
using SolsaVel.Droid;
using SolsaVel.Droid.Services;

namespace SolsaVel.Example
{
    public class Phone
    {
        const int SettleSeconds = 60;
        readonly TextWriter _out;
        readonly List<Task> _running = new();
        object _shownScreen, _shownDialog, _shownToast;

        Phone(TextWriter output) => _out = output;

        public MvxViewPresenter Presenter => (MvxViewPresenter)Mvx.IoCProvider.Resolve<IMvxViewPresenter>();
        public IMvxViewModel Screen => Presenter.Current;
        DialogService Dialogs => (DialogService)Mvx.IoCProvider.Resolve<IDialogService>();
        ToastService Toasts => (ToastService)Mvx.IoCProvider.Resolve<IToastService>();

        public static async Task<Phone> Start(TextWriter output)
        {
            new MainApplication(IntPtr.Zero, JniHandleOwnership.DoNotTransfer).OnCreate();
            var phone = new Phone(output);
            await Mvx.IoCProvider.Resolve<IMvxAppStart>().StartAsync();
            await phone.Execute("do StartupCommand");
            return phone;
        }

        public static async Task Main(string[] args)
        {
            var phone = await Start(Console.Out);
            using var input = args.Length > 0 ? new StreamReader(args[0]) : Console.In;
            for (string line; (line = input.ReadLine()?.Trim()) != null && line != "quit";)
            {
                if (line.Length == 0 || line.StartsWith('#')) continue;
                Console.WriteLine("> " + line);
                try { await phone.Execute(line); }
                catch (Exception e) { Console.WriteLine("error: " + (e.InnerException ?? e).Message); }
            }
            Environment.Exit(0);
        }

        public async Task Execute(string line)
        {
            var words = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            string name = words.ElementAtOrDefault(1), argument = words.ElementAtOrDefault(2);
            var dialog = Dialogs.Current;
            switch (words[0])
            {
                case "show": Show(); break;
                case "do": _running.Add(Do(name, argument)); break;
                case "set": Set(dialog ?? (object)Screen, name, argument); break;
                case "press": Press(dialog ?? throw new InvalidOperationException("no dialog is open"), line[5..].Trim()); break;
                case "back": if (dialog != null) dialog.Press(-1); else _running.Add(Mvx.IoCProvider.Resolve<IMvxNavigationService>().Close(Screen)); break;
                case "draw": Draw(name, argument); break;
                default: throw new ArgumentException("unknown command: " + words[0]);
            }
            await Settle();
        }

        // Waits until what the line started has finished or a dialog waits for the user, then tells what changed on screen.
        async Task Settle()
        {
            for (var until = DateTime.UtcNow.AddSeconds(SettleSeconds); DateTime.UtcNow < until && Dialogs.Current == null;)
            {
                foreach (var task in _running.Where(t => t.IsFaulted)) _out.WriteLine("error: " + task.Exception.GetBaseException().Message);
                _running.RemoveAll(t => t.IsCompleted);
                if (_running.Count == 0 && Screen?.InitializeTask?.IsCompleted != false) break;
                await Task.Delay(20);
            }
            await Task.Delay(100);
            if (Screen != _shownScreen) _out.WriteLine("screen: " + (_shownScreen = Screen)?.GetType().Name);
            var dialog = Dialogs.Current;
            if (dialog != _shownDialog && (_shownDialog = dialog) != null)
                _out.WriteLine($"dialog: {dialog.Title} | {dialog.Message} | {string.Join(" | ", dialog.Buttons.Select(b => $"[{b}]"))}{(dialog.CheckBox == null ? "" : $" | check box: {dialog.CheckBox}")}{(dialog.Text == null ? "" : $" | text: {dialog.Text}")}");
            if (Toasts.Current != (string)_shownToast && (_shownToast = Toasts.Current) != null) _out.WriteLine("toast: " + Toasts.Current);
        }

        void Show()
        {
            var screen = Screen;
            _out.WriteLine(screen?.GetType().FullName ?? "(no screen)");
            foreach (var property in screen?.GetType().GetProperties().Where(p => p.GetIndexParameters().Length == 0 && p.DeclaringType.Namespace?.StartsWith("SolsaVel") == true).OrderBy(p => p.Name) ?? Enumerable.Empty<System.Reflection.PropertyInfo>())
            {
                string value;
                try { value = Format(property.GetValue(screen)); }
                catch (Exception e) { value = "! " + (e.InnerException ?? e).Message; }
                _out.WriteLine($"  {property.Name} = {value}");
            }
            foreach (var message in Dialogs.ConstantMessages) _out.WriteLine($"message: {message.Title} | {message.Message}");
            if (Dialogs.Current is { } dialog) _out.WriteLine($"dialog: {dialog.Title} | {dialog.Message} | {string.Join(" | ", dialog.Buttons)}{(dialog.Error == null ? "" : " | error: " + dialog.Error)}");
        }

        static string Format(object value) => value switch
        {
            null => "null",
            string text => $"\"{text}\"",
            ICommand => "command",
            IEnumerable items => $"[{items.Cast<object>().Count()} items]",
            _ => Convert.ToString(value, CultureInfo.InvariantCulture)
        };

        T Property<T>(string name) where T : class
        {
            var screen = Screen ?? throw new InvalidOperationException("no screen");
            return (screen.GetType().GetProperty(name) ?? screen.GetType().GetProperty(name + "Command"))?.GetValue(screen) as T
                ?? throw new ArgumentException($"{screen.GetType().Name} has no {typeof(T).Name} {name}");
        }

        Task Do(string name, string argument)
        {
            var command = Property<ICommand>(name);
            if (!command.CanExecute(argument)) _out.WriteLine($"{name} cannot run now");
            if (command is IMvxAsyncCommand asyncCommand) return asyncCommand.ExecuteAsync(argument);
            command.Execute(argument);
            return Task.CompletedTask;
        }

        static void Set(object target, string name, string value)
        {
            var property = target?.GetType().GetProperty(name) ?? throw new ArgumentException($"no property {name}");
            var type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
            property.SetValue(target, value == null ? null : type.IsEnum ? Enum.Parse(type, value, true) : Convert.ChangeType(value, type, CultureInfo.InvariantCulture));
        }

        // A button by its text or its number (1 = first); the check box's text ticks or clears it.
        void Press(DialogService.Dialog dialog, string button)
        {
            if (string.Equals(button, dialog.CheckBox, StringComparison.OrdinalIgnoreCase))
            {
                dialog.Checked = !dialog.Checked;
                return;
            }
            int index = Array.FindIndex(dialog.Buttons, b => string.Equals(b, button, StringComparison.OrdinalIgnoreCase));
            if (index < 0 && int.TryParse(button, out var number)) index = number - 1;
            if (index < 0 || index >= dialog.Buttons.Length) throw new ArgumentException("no button " + button);
            if (!dialog.Press(index)) _out.WriteLine("refused: " + dialog.Error);
        }

        // As the screen's canvas view does: it tells the view model its size, then paints through the draw command.
        void Draw(string file, string size)
        {
            var wh = (size ?? "1080 1920").Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToArray();
            var info = new SKImageInfo(wh[0], wh[1]);
            ICommand Find<T>(Func<string, bool> named) => Screen.GetType().GetProperties().FirstOrDefault(p => typeof(T).IsAssignableFrom(p.PropertyType) && named(p.Name))?.GetValue(Screen) as ICommand;
            Find<IMvxCommand<Tuple<int, int>>>(n => n.Contains("Resize"))?.Execute(Tuple.Create(info.Width, info.Height));
            var draw = Find<IMvxCommand<Tuple<SKCanvas, SKImageInfo>>>(n => true) ?? throw new InvalidOperationException($"{Screen?.GetType().Name} has no draw command");
            using var surface = SKSurface.Create(info);
            draw.Execute(Tuple.Create(surface.Canvas, info));
            using var image = surface.Snapshot();
            using var data = image.Encode(SKEncodedImageFormat.Png, 100);
            File.WriteAllBytes(file, data.ToArray());
            _out.WriteLine($"drew {file} ({info.Width}x{info.Height})");
        }
    }
}
