/*
 * Turns an import failure into the text shown on an error screen. Four parameter kinds derive from
 * SettingOutErrorParameter, and only the CSV contents kind carries details about the rows.
 * ViewAppearing checks the runtime type of Parameter and fills TitleMessage, SubtitleMessage and
 * IsContentsError. For contents errors it also fills IndividualError and sends an analytics event.
 * Each bound property raises change notification through SetProperty, so the view updates when the
 * branch assigns it. HelpCommand opens the layout-mode help page in the browser.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using SolsaVel.Core.Services;
using SolsaVel.Core.Strings;
using SolsaVel.Core.Tracking;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace SolsaVel.Core.ViewModels.Measurement.SettingOut;

public class CsvFormatErrorParameter: SettingOutErrorParameter
{
    public CsvFormatErrorParameter(string format) => Format = format;
    public string Format { get; }
}

public class CsvContentsErrorParameter: SettingOutErrorParameter
{
    /// <summary>
    /// nonNumericError is null when no non-numeric cell was found; otherwise it holds the line
    /// number and the rejected text.
    /// </summary>
    public CsvContentsErrorParameter(int columnCount, (int LineNumber, string Value)? nonNumericError)
    {
        ColumnCount = columnCount;
        NonNumericError = nonNumericError;
    }
    
    public int ColumnCount { get; }
    public (int LineNumber, string Value)? NonNumericError { get; }
}

public class CadFormatErrorParameter: SettingOutErrorParameter
{
    public CadFormatErrorParameter(string format) => Format = format;
    
    public string Format { get; }
}

public class CadErrorParameter : SettingOutErrorParameter
{
}

public class SettingOutErrorViewModel : BaseViewModel<SettingOutErrorParameter>
{
    private readonly IBrowserService _browserService;
    private readonly IAnalyticsService _analyticsService;
    
    public SettingOutErrorViewModel(IBrowserService _browserService, IMvxNavigationService navigationService, IAnalyticsService _analyticsService) : base(navigationService)
    {
        this._browserService = _browserService;
        this._analyticsService = _analyticsService;
    }
    
    public string Title => Localisation.Setting_Out_Import_File_Error_Title;

    private bool _isContentsError;
    /// <summary>
    /// True only for CSV contents errors; the other three parameter kinds set it to false.
    /// </summary>
    public bool IsContentsError{
        get => _isContentsError;
        set => SetProperty(ref _isContentsError, value);
    }

    private string _titleMessage;
    public string TitleMessage{
        get => _titleMessage;
        set => SetProperty(ref _titleMessage, value);
    }
    
    private string _subtitleMessage;
    public string SubtitleMessage{
        get => _subtitleMessage;
        set => SetProperty(ref _subtitleMessage, value);
    }
    
    /// <summary>
    /// Assigned only in the CSV contents branch, so it stays null for format and CAD errors.
    /// </summary>
    private string _individualError;
    public string IndividualError{
        get => _individualError;
        set => SetProperty(ref _individualError, value);
    }
    
    private ICommand _helpCommand;
    /// <summary>
    /// The command is built on first read and the same instance is returned afterwards.
    /// </summary>
    public ICommand HelpCommand => _helpCommand ??= new MvxAsyncCommand(OnHelp);

    private Task OnHelp()
    {
        return _browserService.OpenBrowser(BrowserService.LayoutModeAboutUrl);
    }
    
    /// <summary>
    /// Parameter is matched against the four kinds in order; a parameter of any other type leaves
    /// every message property unchanged.
    /// </summary>
    public override void ViewAppearing()
    {
        base.ViewAppearing();
        
        if (Parameter is CsvContentsErrorParameter csvContentsParameter)
        {
            IsContentsError = true;
            TitleMessage = Localisation.Setting_Out_Import_Error_Title_Validate;
            SubtitleMessage = Localisation.Setting_Out_Csv_Import_Error_Subtitle_CSV;
            
            // A wrong column count takes precedence: with ColumnCount 3 the column message is
            // shown even if NonNumericError is also set. With two columns and no NonNumericError,
            // IndividualError is left unset.
            if (csvContentsParameter.ColumnCount != 2)
            {
                IndividualError = string.Format(Localisation.Setting_Out_Import_Error_Columns, csvContentsParameter.ColumnCount);
                _analyticsService.Track(AnalyticsConstants.UserEvents.LayoutCSVErrorColumns, (AnalyticsConstants.Properties.ColumnCount, csvContentsParameter.ColumnCount));
            }
            else if (csvContentsParameter.NonNumericError != null)
            {
                // The format arguments are the offending value first and its line number second.
                IndividualError = string.Format(Localisation.Setting_Out_Import_Error_Non_Numeric, csvContentsParameter.NonNumericError.Value.Value, csvContentsParameter.NonNumericError.Value.LineNumber);
                _analyticsService.Track(AnalyticsConstants.UserEvents.LayoutCSVErrorValueInvalid, (AnalyticsConstants.Properties.Input, csvContentsParameter.NonNumericError.Value.Value));
            }
        }
        else if (Parameter is CsvFormatErrorParameter csvFormatParameter)
        {
            IsContentsError = false;
            TitleMessage = Localisation.Setting_Out_Import_Error_Title_Import;
            // The subtitle embeds the rejected format string, so the user sees which format was
            // refused.
            SubtitleMessage = string.Format(Localisation.Setting_Out_Csv_Import_Error_Subtitle_Other, csvFormatParameter.Format);
        }
        else if (Parameter is CadFormatErrorParameter cadFormatParameter)
        {
            IsContentsError = false;
            TitleMessage = Localisation.Setting_Out_Import_Error_Title_Import;
            SubtitleMessage =
                string.Format(Localisation.Setting_Out_Cad_Import_Error_Subtitle_Format, cadFormatParameter.Format);
        }
        else if (Parameter is CadErrorParameter cadParameter)
        {
            IsContentsError = false;
            TitleMessage = Localisation.Setting_Out_Import_Error_Title_Import;
            SubtitleMessage =
                Localisation.Setting_Out_Cad_Import_Error_Subtitle_Other;
        }
    }
}
