/*
 * Adds arrow commands, selected indices, the selected wall and selection text to the canvas view
 * model.
 */
using SolsaVel.Core.SkiaLib;
using SytaRia.Model.Outputs.Walls;
using MvvmCross.Commands;

namespace SolsaVel.Core.ViewModels;

public interface ISkiaSelectableViewModel : ISkiaViewModel
{
    public IMvxCommand LeftArrowCommand { get; }
    public IMvxCommand RightArrowCommand { get; }

    public int SelectedPoint { get; }
    public int SelectedEdge { get; }
    public int SelectedPath { get; }

    public Wall CurrentSelection { get; }

    string GetSelectedTitle();
    string[] GetSelectedData();
}
