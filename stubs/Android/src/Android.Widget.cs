// Stand-in for Android.Widget, Android.Text, Android.Text.Method and Android.Webkit: widgets hold text, state and
// progress, and raise TextChanged / ProgressChanged when those are set; nothing is drawn.
using System;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Text;
using Android.Text.Method;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;

namespace Android.Widget
{
    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context) { }
        public FrameLayout(Context context, IAttributeSet attrs) : base(context) { }
        public FrameLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context) { }
        public FrameLayout(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context) { }
    }

    public class Space : View { public Space(Context context) : base(context) { } }

    public class TextView : View
    {
        string _text = string.Empty;
        public TextView(Context context) : base(context) { }
        public TextView(Context context, IAttributeSet attrs) : base(context) { }

        public event EventHandler<TextChangedEventArgs> TextChanged;
        public event EventHandler<EditorActionEventArgs> EditorAction;

        public string Text
        {
            get => _text;
            set { _text = value ?? string.Empty; TextChanged?.Invoke(this, new TextChangedEventArgs()); }
        }
        public string Hint { get; set; }
        public PaintFlags PaintFlags { get; set; }
        public Color CurrentTextColor { get; private set; }
        public float TextSize { get; private set; }
        public int MaxLines { get; private set; }
        public InputTypes InputType { get; set; }
        public ImeAction ImeOptions { get; set; }
        public ITransformationMethod TransformationMethod { get; set; }
        public IInputFilter[] Filters { get; private set; }

        public void SetTextColor(Color color) => CurrentTextColor = color;
        public void SetTextSize(ComplexUnitType unit, float size) => TextSize = size;
        public void SetMaxLines(int maxLines) => MaxLines = maxLines;
        public void SetAutoSizeTextTypeUniformWithConfiguration(int min, int max, int step, int unit) { }
        public void SetFilters(IInputFilter[] filters) => Filters = filters;

        public class EditorActionEventArgs : EventArgs
        {
            public EditorActionEventArgs(ImeAction actionId) => ActionId = actionId;
            public ImeAction ActionId { get; }
            public bool Handled { get; set; }
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { }
        public int SelectionStart { get; private set; }
        public int SelectionEnd { get; private set; }
        public void SetSelection(int start, int stop)
        {
            SelectionStart = Math.Clamp(start, 0, Text.Length);
            SelectionEnd = Math.Clamp(stop, 0, Text.Length);
        }
    }

    public class Button : TextView { public Button(Context context) : base(context) { } }

    public class CompoundButton : Button
    {
        public CompoundButton(Context context) : base(context) { }
        public bool Checked { get; set; }
        public ColorStateList ButtonTintList { get; set; }
    }

    public class CheckBox : CompoundButton { public CheckBox(Context context) : base(context) { } }
    public class RadioButton : CompoundButton { public RadioButton(Context context) : base(context) { } }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context) { }
        public Drawable Drawable { get; private set; }
        public Color ColorFilter { get; private set; }
        public void SetImageDrawable(Drawable drawable) => Drawable = drawable;
        public void SetColorFilter(Color color) => ColorFilter = color;
    }

    public class ImageButton : ImageView { public ImageButton(Context context) : base(context) { } }

    public class ProgressBar : View
    {
        int _progress;
        public ProgressBar(Context context) : base(context) { }
        public ProgressBar(Context context, IAttributeSet attrs) : base(context) { }
        public int Min { get; set; }
        public int Max { get; set; } = 100;
        public int Progress
        {
            get => _progress;
            set { _progress = Math.Clamp(value, Min, Max); OnProgressSet(); }
        }
        internal virtual void OnProgressSet() { }
    }

    public class SeekBar : ProgressBar
    {
        public SeekBar(Context context) : base(context) { }
        public SeekBar(Context context, IAttributeSet attrs) : base(context) { }
        public event EventHandler<ProgressChangedEventArgs> ProgressChanged;
        internal override void OnProgressSet() => ProgressChanged?.Invoke(this, new ProgressChangedEventArgs(Progress, false));

        public class ProgressChangedEventArgs : EventArgs
        {
            public ProgressChangedEventArgs(int progress, bool fromUser) { Progress = progress; FromUser = fromUser; }
            public int Progress { get; }
            public bool FromUser { get; }
        }
    }
}

namespace Android.Text
{
    [Flags] public enum InputTypes { ClassText = 1, TextVariationPassword = 0x80 }
    public interface IInputFilter { }
    public class TextChangedEventArgs : EventArgs { }
}

namespace Android.Text.Method
{
    public interface ITransformationMethod { }
    public class PasswordTransformationMethod : Java.Lang.Object, ITransformationMethod { }
}

namespace Android.Webkit
{
    public class WebView : ViewGroup
    {
        public WebView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context) { }
    }
}
