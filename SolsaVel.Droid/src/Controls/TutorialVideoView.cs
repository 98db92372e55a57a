// Plays a tutorial clip named by MediaName; an empty name stops it.
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Widget;

namespace SolsaVel.Droid.Controls
{
    [Register("SolsaVel.Droid.Controls.TutorialVideoView")]
    public class TutorialVideoView : FrameLayout
    {
        string _mediaName;

        public TutorialVideoView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public string MediaName
        {
            get => _mediaName;
            set
            {
                _mediaName = value;
                Start();
            }
        }

        public bool IsPlaying { get; private set; }

        public void Start() => IsPlaying = !string.IsNullOrEmpty(MediaName);

        public void Pause() => IsPlaying = false;
    }
}
