/*
 * Canvas view model: gesture mode, a single tap command taking an SKPoint, and a plain double tap
 * command.
 */
using SolsaVel.Core.SkiaLib;
using MvvmCross.Commands;
using SkiaSharp;

namespace SolsaVel.Core.ViewModels;

public interface ISkiaViewModel
{
    GestureMode GestureMode { get; }
    IMvxCommand<SKPoint> CanvasSingleTapCommand { get; }
    IMvxCommand CanvasDoubleTapCommand { get; }
}
