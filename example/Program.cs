// Plays Android and the screen for the app in SolsaVel.Droid: creates its Application as Android does, runs the app start (and the start
// screen's startup command, as its view does on create), then reads typed lines from stdin or a script file and acts on the
// screen on top: show [NAME], do NAME [ARG], set NAME VALUE, press BUTTON, back, draw FILE.png [W H], wait SECONDS, pick FILE (the file the next file or photo
// picker returns), intent ACTION [KEY=VALUE ...] (another app's intent to the app, data=PATH the file it opens; its answer is shown when the app gives it),
// net on|off, quit. What the app opens in the browser, shares or puts in an e-mail is shown as it happens. A NAME may reach into the
// screen (Ribbon.ShowRibbonCommand, MenuItems.2.SelectedCommand); a command taking a list item gets the one the ARG names (or numbers), a canvas tap X,Y.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Microsoft.Maui.ApplicationModel.Communication;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Presenters;
using MvvmCross.ViewModels;
using SkiaSharp;
using SkiaSharp.Views.Android;
using SolsaVel.Core.Services;
using SolsaVel.Core.ViewModels.Imaging;
using SolsaVel.Droid;
using SolsaVel.Droid.Services;
using SolsaVel.Droid.Views.AppStartup;
using SolsaVel.Droid.Views.Imaging;

namespace SolsaVel.Example
{
    public class Phone
    {
        const int SettleSeconds = 60;
        readonly TextWriter _out;
        readonly List<Task> _running = new();
        object _shownScreen, _shownDialog, _shownToast;
        SKCanvasView _canvas;
        readonly HashSet<object> _opened = new(new object[] { Microsoft.Maui.ApplicationModel.Browser.LastUri, Share.LastRequest, Email.LastMessage }, ReferenceEqualityComparer.Instance); // an earlier start's are not shown

        Phone(TextWriter output) => _out = output;

        public MvxViewPresenter Presenter => (MvxViewPresenter)Mvx.IoCProvider.Resolve<IMvxViewPresenter>();
        public IMvxViewModel Screen => Presenter.Current;
        DialogService Dialogs => (DialogService)Mvx.IoCProvider.Resolve<IDialogService>();
        ToastService Toasts => (ToastService)Mvx.IoCProvider.Resolve<IToastService>();

        public static async Task<Phone> Start(TextWriter output)
        {
            // Android starts the app in a new process; a start after another in this one first drops the settings' cached values and services.
            foreach (var field in typeof(SolsaVel.Core.App).Assembly.GetTypes().Where(t => t.Namespace == "SolsaVel.Core.Settings" || t == typeof(SolsaVel.Core.Extensions.SettingsExtensions))
                .SelectMany(t => t.GetFields(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic))
                .Where(f => !f.IsInitOnly && !f.IsLiteral && (f.FieldType.IsInterface || Nullable.GetUnderlyingType(f.FieldType) != null || f.FieldType.IsGenericType && f.Name.StartsWith('_'))))
                field.SetValue(null, null);
            // The old process's link to the device ends with it (what still listens to the adapter hears of it).
            await Plugin.BLE.CrossBluetoothLE.Current.Adapter.DisconnectDeviceAsync(Plugin.BLE.SimulatedDevice.Current);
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
                case "show": Show(name == null ? Screen : Owner(name + ".")); break;
                case "do": _running.Add(Do(name, argument)); break;
                case "set": Set(dialog ?? (object)Screen, name, argument); break;
                case "press": Press(dialog ?? throw new InvalidOperationException("no dialog is open"), line[5..].Trim()); break;
                case "back": if (dialog != null) dialog.Press(-1); else _running.Add(Mvx.IoCProvider.Resolve<IMvxNavigationService>().Close(Screen)); break;
                case "draw": Draw(name, argument); break;
                case "wait": await Task.Delay(TimeSpan.FromSeconds(double.Parse(name, CultureInfo.InvariantCulture))); break;
                case "pick": Microsoft.Maui.Storage.FilePicker.NextPick = Microsoft.Maui.Media.MediaPicker.NextPick = line[5..].Trim(); break;
                case "intent": _ = Answer(Deliver(name, argument)); break;
                case "net": Microsoft.Maui.Networking.Connectivity.NetworkAccess = name == "off" ? Microsoft.Maui.Networking.NetworkAccess.None : Microsoft.Maui.Networking.NetworkAccess.Internet; break;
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
            // As Android does when a screen opens, its view is made (the one SolsaVel.Droid view played here: the logo editor's); it is drawn as the phone settles.
            if (Screen != _shownScreen) _canvas = Screen is ImageEditViewModel editor ? ((ViewGroup)new ImageEditFragment { ViewModel = editor }.OnCreateView(LayoutInflater.From(Application.Context), null, null)).GetChildAt(0) as SKCanvasView : null;
            if (_canvas != null) { var size = new SKImageInfo(1080, 1920); using var frame = SKSurface.Create(size); Paint(frame, size); }
            if (Screen != _shownScreen) _out.WriteLine("screen: " + (_shownScreen = Screen)?.GetType().Name + (Screen?.InitializeTask?.Exception is { } failed ? " (error: " + failed.GetBaseException().Message + ")" : ""));
            var dialog = Dialogs.Current;
            if (dialog != _shownDialog && (_shownDialog = dialog) != null)
                _out.WriteLine($"dialog: {dialog.Title} | {dialog.Message} | {string.Join(" | ", dialog.Buttons.Select(b => $"[{b}]"))}{(dialog.CheckBox == null ? "" : $" | check box: {dialog.CheckBox}")}{(dialog.Text == null ? "" : $" | text: {dialog.Text}")}");
            if (Toasts.Current != (string)_shownToast && (_shownToast = Toasts.Current) != null) _out.WriteLine("toast: " + Toasts.Current);
            foreach (var (kind, shown) in new[] { ("browser", Microsoft.Maui.ApplicationModel.Browser.LastUri), ("share", Share.LastRequest), ("email", Email.LastMessage) })
                if (shown != null && _opened.Add(shown)) _out.WriteLine($"{kind}: " + (shown switch
                {
                    EmailMessage m => $"to {string.Join(", ", m.To)} | {m.Subject} | {m.Body?.ReplaceLineEndings(" / ")} | attachments: {string.Join(", ", m.Attachments.Select(a => a.FullPath))}",
                    ShareTextRequest t => $"{t.Title} | {t.Subject} | {t.Text}",
                    ShareFileRequest f => $"{f.Title} | {f.File.FullPath}",
                    ShareMultipleFilesRequest f => string.Join(", ", f.Files.Select(x => x.FullPath)),
                    _ => shown.ToString()
                }));
        }

        // The screen, or a part of it by a dotted name (a list shows one line per item: 1 = first).
        void Show(object screen)
        {
            _out.WriteLine(screen?.GetType().FullName ?? "(no screen)");
            if (screen is IEnumerable list and not string)
                foreach (var (item, n) in list.Cast<object>().Select((item, n) => (item, n + 1)))
                    _out.WriteLine($"  {n}. {item?.GetType().Name}{string.Concat(item?.GetType().GetProperties().Where(p => p.GetIndexParameters().Length == 0 && p.DeclaringType.Namespace?.StartsWith("SolsaVel") == true && (p.PropertyType.IsPrimitive || p.PropertyType.IsEnum || p.PropertyType == typeof(string)))
                        .Select(p => { try { return $" {p.Name}={Format(p.GetValue(item))}"; } catch { return ""; } }) ?? Enumerable.Empty<string>())}");
            foreach (var property in screen?.GetType().GetProperties().Where(p => p.GetIndexParameters().Length == 0 && (screen != Screen || p.DeclaringType.Namespace?.StartsWith("SolsaVel") == true)).OrderBy(p => p.Name) ?? Enumerable.Empty<System.Reflection.PropertyInfo>())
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
            IEnumerable items => $"[{items.Cast<object>().Count()} items]{string.Concat(items.Cast<object>().Select(i => i.GetType().GetProperty("Name")?.GetValue(i) is string n ? $" \"{n}\"" : ""))}",
            _ => Convert.ToString(value, CultureInfo.InvariantCulture)
        };

        T Property<T>(string name) where T : class
        {
            var screen = Screen ?? throw new InvalidOperationException("no screen");
            var owner = Owner(name);
            name = name.Split('.')[^1];
            return (owner?.GetType().GetProperty(name) ?? owner?.GetType().GetProperty(name + "Command"))?.GetValue(owner) as T
                ?? throw new ArgumentException($"{screen.GetType().Name} has no {typeof(T).Name} {name}");
        }

        // A part of the screen its view binds to by a dotted name (e.g. Ribbon.ShowRibbonCommand, MenuItems.2.SelectedCommand): the object holding the last name.
        object Owner(string name) => name.Split('.')[..^1].Aggregate((object)Screen, (o, part) => o?.GetType().GetProperty(part) is { } p ? p.GetValue(o) : o is IEnumerable list ? Pick(list.Cast<object>().ToList(), part) : null);

        // A list item, as the view hands one to a command: among the screen's lists, the item whose name (or other text) is the argument, else the Nth (1 = first).
        object Item(object owner, Type type, string text) => Pick(new[] { owner, Screen }.Distinct().SelectMany(o => o.GetType().GetProperties().Where(p => p.GetIndexParameters().Length == 0 && p.PropertyType != typeof(string) && typeof(IEnumerable).IsAssignableFrom(p.PropertyType))
            .SelectMany(p => (p.GetValue(o) as IEnumerable)?.Cast<object>() ?? Enumerable.Empty<object>())).Where(type.IsInstanceOfType).Distinct().ToList(), text);

        static object Pick(List<object> items, string text)
        {
            bool Shows(object item) => Texts(item).Contains(text, StringComparer.OrdinalIgnoreCase);
            return items.FirstOrDefault(Shows) ?? (int.TryParse(text, out var n) && n > 0 && n <= items.Count ? items[n - 1] : throw new ArgumentException($"no item {text} on screen"));
        }

        static IEnumerable<string> Texts(object item) => item.GetType().GetProperties().Where(p => p.GetIndexParameters().Length == 0 && (p.PropertyType == typeof(string) || typeof(Enum).IsAssignableFrom(p.PropertyType)))
            .Select(p => { try { return Convert.ToString(p.GetValue(item)); } catch { return null; } });

        Task Do(string name, string argument)
        {
            // A view's button that calls a view model method (no command) is played by the method's name.
            if (Screen?.GetType() is { } screen && screen.GetProperty(name) == null && screen.GetProperty(name + "Command") == null && screen.GetMethod(name) is { } method)
                return method.Invoke(Screen, method.GetParameters().Select(p => Parse(p.ParameterType, argument)).ToArray()) as Task ?? Task.CompletedTask;
            var command = Property<ICommand>(name);
            var type = command.GetType().GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IMvxCommand<>))?.GetGenericArguments()[0];
            // A canvas tap takes the view point X,Y in pixels of the last draw.
            object parameter = argument != null && type == typeof(SKPoint) && argument.Split(',') is var xy ? new SKPoint(float.Parse(xy[0], CultureInfo.InvariantCulture), float.Parse(xy[1], CultureInfo.InvariantCulture))
                : argument != null && type == typeof(Type) ? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(argument)).First(t => t != null) // a button for a kind of thing: its type's full name
                : argument != null && type != null && type != typeof(string) && !type.IsEnum && Type.GetTypeCode(type) == TypeCode.Object ? Item(Owner(name), type, argument) : argument;
            if (!command.CanExecute(parameter)) _out.WriteLine($"{name} cannot run now");
            if (command is IMvxAsyncCommand asyncCommand) return asyncCommand.ExecuteAsync(parameter);
            command.Execute(parameter);
            return Task.CompletedTask;
        }

        static void Set(object target, string name, string value)
        {
            var property = target?.GetType().GetProperty(name) ?? throw new ArgumentException($"no property {name}");
            property.SetValue(target, Parse(property.PropertyType, value));
        }

        static object Parse(Type type, string value)
        {
            var plain = Nullable.GetUnderlyingType(type) ?? type;
            return value == null ? null : plain.IsEnum ? Enum.Parse(plain, value, true) : Convert.ChangeType(value, plain, CultureInfo.InvariantCulture);
        }

        // As Android does with an intent for the app's running start activity (single task): hands it over through OnNewIntent.
        static Activity Deliver(string action, string extras)
        {
            var intent = new Intent { Action = action };
            foreach (var pair in (extras ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(e => e.Split('=', 2)))
                if (pair[0] == "data") intent.Data = Android.Net.Uri.Parse(pair[1]); // the file or link the intent opens
                else _ = bool.TryParse(pair[1], out var flag) ? intent.PutExtra(pair[0], flag) : int.TryParse(pair[1], out var number) ? intent.PutExtra(pair[0], number) : intent.PutExtra(pair[0], pair[1]);
            var activity = new AppStartupContainerActivity();
            typeof(Activity).GetMethod("OnNewIntent", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(activity, new object[] { intent });
            return activity;
        }

        // What the asking app gets back once the activity finishes: its result code and the extras it reads.
        async Task Answer(Activity activity)
        {
            while (!activity.IsFinishing) await Task.Delay(20);
            _out.WriteLine($"answer: {activity.ResultCode}{string.Concat(new[] { "DevList", "Measurement", "Error", "ErrorCode" }.Where(k => activity.ResultData?.HasExtra(k) == true).Select(k => $" | {k}={activity.ResultData.GetStringExtra(k).ReplaceLineEndings(" ")}"))}");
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

        // As the screen's canvas view does: it tells the view model its size, then paints through the draw command (or the shown view's canvas paints).
        void Draw(string file, string size)
        {
            var wh = (size ?? "1080 1920").Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToArray();
            var info = new SKImageInfo(wh[0], wh[1]);
            ICommand Find<T>(Func<string, bool> named) => Screen.GetType().GetProperties().FirstOrDefault(p => typeof(T).IsAssignableFrom(p.PropertyType) && named(p.Name))?.GetValue(Screen) as ICommand;
            Find<IMvxCommand<Tuple<int, int>>>(n => n.Contains("Resize"))?.Execute(Tuple.Create(info.Width, info.Height));
            using var surface = SKSurface.Create(info);
            if (_canvas != null) Paint(surface, info);
            else (Find<IMvxCommand<Tuple<SKCanvas, SKImageInfo>>>(n => true) ?? throw new InvalidOperationException($"{Screen?.GetType().Name} has no draw command")).Execute(Tuple.Create(surface.Canvas, info));
            using var image = surface.Snapshot();
            using var data = image.Encode(SKEncodedImageFormat.Png, 100);
            File.WriteAllBytes(file, data.ToArray());
            _out.WriteLine($"drew {file} ({info.Width}x{info.Height})");
        }

        // The shown view's canvas paints the surface, as Android has it do when the view is drawn.
        void Paint(SKSurface surface, SKImageInfo info) => typeof(SKCanvasView).GetMethod("OnPaintSurface", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
            .Invoke(_canvas, new object[] { new SKPaintSurfaceEventArgs(surface, info) });
    }
}
