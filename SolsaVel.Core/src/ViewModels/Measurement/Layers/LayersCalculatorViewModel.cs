/*
 * Builds and maintains an area calculator list from a measurement result: a first header, then the
 * main surface and its layers, then a second header that starts the section of layers to subtract.
 * Position relative to the second header decides whether a layer is added or subtracted, so every
 * change to visibility or order ends in CalculateValues. That method recomputes both header totals
 * and TotalAreaSum and reassigns each item's IsPositiveLayer from its current position. Initialize
 * must run before the commands, because it fills Layers with the two headers the other methods
 * search for by their localized names.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using SolsaVel.Core.Controllers;
using SolsaVel.Core.Extensions;
using SolsaVel.Core.Models.Layers;
using SolsaVel.Core.GarneRio.Models;
using SolsaVel.Core.Services;
using SolsaVel.Core.Strings;
using SolsaVel.Core.Tracking;
using SolsaVel.Core.ViewModels.Dialogs;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace SolsaVel.Core.ViewModels.Measurement.Layers;

public class LayersCalculatorViewModel : BaseViewModel<MeasurementLayersViewModelParameter>
{
    private readonly ILayersCalculatorController _layersCalculatorController;
    private readonly IDialogService _dialogService;
    private readonly IBrowserService _browserService;
    private IMvxCommand _showLayersCalculatorInformationCommand;
    private IMvxCommand _itemVisibilityCommand;
    private IMvxCommand _itemMovedCommand;
    private IMvxCommand _itemsDidReorderCommand;
    private MvxObservableCollection<LayersCalculatorItemModel> _layers = new MvxObservableCollection<LayersCalculatorItemModel>();
    private double _totalAreaSum;
    
    public MvxObservableCollection<LayersCalculatorItemModel> Layers
    {
        get => _layers;
        set => SetProperty(ref _layers, value);
    }

    public IMvxCommand ShowLayersCalculatorInformationCommand => _showLayersCalculatorInformationCommand ??=
        new MvxAsyncCommand(DoShowLayersCalculatorInformation);

    public IMvxCommand ItemVisibilityCommand => _itemVisibilityCommand ??=
        new MvxCommand<LayersCalculatorItemModel>(OnItemVisibilityCommand);

    public IMvxCommand ItemMovedCommand => _itemMovedCommand ??=
        new MvxCommand<LayersCalculatorItemModel>(OnItemMovedCommand);

    public IMvxCommand ItemsDidReorderCommand => _itemsDidReorderCommand ??= new MvxCommand(OnItemsDidReorderCommand);

    public double TotalAreaSum
    {
        get => _totalAreaSum;
        set => SetProperty(ref _totalAreaSum, value);
    }

    public LayersCalculatorViewModel(
        IMvxNavigationService navigationService,
        ILayersCalculatorController layersCalculatorController,
        IDialogService dialogService,
        IBrowserService browserService) : base(navigationService)
    {
        _layersCalculatorController = layersCalculatorController;
        _dialogService = dialogService;
        _browserService = browserService;
    }

    private void OnItemVisibilityCommand(LayersCalculatorItemModel item)
    {
        // Hidden items stay in the list but CalculateValues leaves them out of both sums.
        item.Hidden = !item.Hidden;
        CalculateValues();
    }

    /// <summary>
    /// Drag reordering can move items across the second header, so the sums and each item's side
    /// must be recomputed.
    /// </summary>
    private void OnItemsDidReorderCommand() => CalculateValues();

    private void OnItemMovedCommand(LayersCalculatorItemModel item)
    {
        // The second header is found by its localized name, so a non-header item with that name is
        // not matched, but a renamed header would not be found and the move is skipped.
        int? indexOfSecondHeader = Layers?.IndexOf(x => x.IsHeader && x.Name == Localisation.Layers_Calculator_Page_Second_Header);

        if (!indexOfSecondHeader.HasValue)
            return;

        var itemIndex = Layers?.IndexOf(item);

        if (!itemIndex.HasValue)
            return;

        // An item with an index below the header's index is in the added section and is moving to
        // the subtracted one, which sets the analytics destination.
        var wasGoingUp = itemIndex.Value < indexOfSecondHeader.Value;
        
        AnalyticsService.Track(AnalyticsConstants.UserEvents.MovedLayer, (AnalyticsConstants.Properties.Method, AnalyticsConstants.Values.Arrow),
            (AnalyticsConstants.Properties.Destination,
                wasGoingUp ? AnalyticsConstants.Values.SubtractedLayers : AnalyticsConstants.Values.AddedLayers));
        
        // Removing first and inserting at the old header index moves the item across the header.
        // With the header at 3 and the item at 1, removal shifts the header to 2 and the insert at
        // 3 puts the item just after it. With the item at 5, removal leaves the header at 3 and
        // the insert puts the item just before it.
        Layers.RemoveAt(itemIndex.Value);
        Layers.Insert(indexOfSecondHeader.Value, item);

        CalculateValues();
    }

    public override Task Initialize()
    {
        AnalyticsService.Track(AnalyticsConstants.UserEvents.ViewedLayersCalculatorEvent);
        
        var measurementResult = Parameter.MeasurementResult;

        // Without a measurement result Layers stays empty, so the headers are missing and the move
        // command does nothing.
        if (measurementResult is null)
            return base.Initialize();

        var calculatorItems = new List<LayersCalculatorItemModel>();

        calculatorItems.Add(new LayersCalculatorItemModel
        {
            IsHeader = true,
            Name = Localisation.Layers_Calculator_Page_First_Header
        });

        var mainSurface = _layersCalculatorController.GetAreaFromMeasurementResultLayer(measurementResult);

        // The main surface gets an entry only when its area is zero or more, and it always starts
        // in the added section.
        if (mainSurface >= 0)
            calculatorItems.Add(new LayersCalculatorItemModel
            {
                Name = measurementResult.Name,
                ItemArea = _layersCalculatorController.GetAreaFromMeasurementResultLayer(measurementResult),
                IsPositiveLayer = true,
            });

        var positiveLayers = measurementResult.Layers.Select(x => new LayersCalculatorItemModel()
        {
            Name = x.Name,
            ItemArea = _layersCalculatorController.GetAreaFromMeasurementResultLayer(x),
            IsPositiveLayer = true
        });

        // Layers whose area is negative are dropped, as with the main surface.
        calculatorItems.AddRange(positiveLayers.Where(x => x.ItemArea >= 0));

        // The second header goes last, so the subtracted section starts out empty.
        calculatorItems.Add(new LayersCalculatorItemModel
        {
            IsHeader = true,
            Name = Localisation.Layers_Calculator_Page_Second_Header
        });

        Layers?.ReplaceWith(calculatorItems);
        
        CalculateValues();

        return base.Initialize();
    }

    private async Task DoShowLayersCalculatorInformation()
    {
        AnalyticsService.Track(AnalyticsConstants.UserEvents.OpenedAreaCalculatorDialog, 
            (AnalyticsConstants.Properties.ContextProperty, AnalyticsConstants.Values.AreaCalculator));

        // OnHelp is passed as a callback to the dialog, and that callback tracks the help event
        // and opens the help page.
        await _dialogService.ShowConfirmationCancelAsync(Localisation.Layers_Calculator_Page_Title,
            Localisation.Layers_Calculator_Information, Localisation.LearnMore, Localisation.Ok,
            DialogIcon.None, OnHelp, null, Orientation.Vertical, false, ButtonStyle.Positive);
    }

    private Task OnHelp()
    {
        AnalyticsService.Track(AnalyticsConstants.UserEvents.OpenedHelpTutorialEvent,
            (AnalyticsConstants.Properties.MenuTypeProperty,
                AnalyticsConstants.Values.MenuHelpLayerCalculatorValue));

        return _browserService.OpenBrowser(BrowserService.LayersCalculatorHelpUrl);
    }

    /// <summary>
    /// Walks Layers in order, switching from adding to subtracting at the second header and
    /// skipping headers and hidden items. For example, visible added areas 10 and 4 and a
    /// subtracted area 3 give a first header value of 14, a second header value of 3, and a
    /// TotalAreaSum of 11.
    /// </summary>
    private void CalculateValues()
    {
        double layersSum = 0;
        double subtractedLayersSum = 0;

        var layerPositive = true;

        foreach (var layer in Layers)
        {
            if (layer.IsHeader && layer.Name == Localisation.Layers_Calculator_Page_Second_Header)
                layerPositive = false;

            if (!layer.IsHeader && !layer.Hidden)
            {
                if (layerPositive)
                    layersSum += layer.ItemArea;
                else
                    subtractedLayersSum += layer.ItemArea;
            }

            // Headers get the flag too, so the second header itself is marked as not positive.
            layer.IsPositiveLayer = layerPositive;
        }

        var firstHeader = Layers.FirstOrDefault(x =>
            x.IsHeader && x.Name == Localisation.Layers_Calculator_Page_First_Header);

        if (firstHeader != null)
            firstHeader.HeaderValue = layersSum;

        var seconderHeader = Layers.FirstOrDefault(x =>
            x.IsHeader && x.Name == Localisation.Layers_Calculator_Page_Second_Header);
        
        if (seconderHeader != null)
            seconderHeader.HeaderValue = subtractedLayersSum;

        TotalAreaSum = layersSum - subtractedLayersSum;
    }
}
