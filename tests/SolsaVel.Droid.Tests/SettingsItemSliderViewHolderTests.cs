// A settings slider row the list recycles for another slider: binding it runs no command and keeps the new slider's position.
using Android.App;
using Android.Widget;
using AndroidX.ConstraintLayout.Widget;
using MvvmCross.Commands;
using SolsaVel.Core.ViewModels.Settings.Items;
using SolsaVel.Droid.Controls;
using SolsaVel.Droid.Views.Home;
using Xunit;

namespace SolsaVel.Droid.Tests
{
    public class SettingsItemSliderViewHolderTests
    {
        [Fact]
        public void ARecycledSliderRowTakesTheNewSliderWithoutRunningACommand()
        {
            var context = Application.Context;
            var row = new FrameLayout(context);
            var seekbar = new FixedSeekBar(context, null) { Id = Resource.Id.seekbar };
            row.AddView(new TextView(context) { Id = Resource.Id.subTitleTextView });
            row.AddView(seekbar);
            row.AddView(new ConstraintLayout(context) { Id = Resource.Id.sliderRoot });
            // The stand-in seekbar reports unchanged sets too, so a row answering its own set would never stop.
            int reports = 0, runs = 0;
            seekbar.ProgressChanged += (s, e) => Assert.True(++reports < 10, "the row answered its own progress set");

            var holder = new SettingsItemSliderViewHolder(row);
            var second = new SettingsItemSlider(SettingsPosition.None, "second", "second", new[] { "a", "b" }, new MvxCommand(() => runs++), 1);
            holder.Bind(new SettingsItemSlider(SettingsPosition.None, "first", "first", new[] { "a", "b", "c", "d" }, new MvxCommand(() => runs++), 3));
            holder.Bind(second);

            Assert.Equal(0, runs);
            Assert.Equal(1, second.SelectedPosition);
            Assert.Equal((1, 1), (seekbar.Max, seekbar.Progress));
        }
    }
}
