/*
 * Presents stored groupings so the user can pick one or create a new one, and closes with the
 * chosen Grouping as the result. Initialize loads all files and all groupings together. For each
 * grouping it derives summary values (latest dates, file count, content flags) from the files
 * whose Grouping ID matches, then fills Groupings newest first. Both the select command and the
 * add command end in OnGroupingSelected, which closes the view model with the item's Grouping.
 * AddGrouping trims the entered name and, if a grouping with that name is already listed, tells
 * the user and reuses it; otherwise it saves a new grouping and puts it at the top of the list.
 */
using System;
using System.Threading.Tasks;
using SolsaVel.Core.Services;
using SolsaVel.Core.Services.Models.FileService;
using SolsaVel.Core.ViewModels.Dialogs;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using SolsaVel.Core.Database.Models;
using SolsaVel.Core.Settings;
using SolsaVel.Core.Controls;
using System.Collections.Generic;
using System.Linq;
using SolsaVel.Core.Strings;

namespace SolsaVel.Core.ViewModels.Measurement
{
    public class SelectGroupingViewModel : BaseViewModelReturn<SelectGroupingParameter, Grouping>
    {
        /// <summary>
        /// Initialize and AddGrouping add to this same instance rather than assigning a new
        /// collection.
        /// </summary>
        private BravodexObservableCollection<GroupingLoadItem> _groupings = new BravodexObservableCollection<GroupingLoadItem>();
        public BravodexObservableCollection<GroupingLoadItem> Groupings
        {
            get { return _groupings; }
            set { SetProperty(ref _groupings, value); }
        }

        private GroupingLoadItem _selectedGrouping;
        public GroupingLoadItem SelectedGrouping
        {
            get { return _selectedGrouping; }
            set { SetProperty(ref _selectedGrouping, value); }
        }

        public string Title => Localisation.Save_Measurement_Grouping_Select_Button;
        public string AddButtonTitle => Localisation.Select_Grouping_Button_Add;

        bool _loading;
        /// <summary>
        /// True only while Initialize is gathering and building the list.
        /// </summary>
        public bool Loading
        {
            get { return _loading; }
            set { SetProperty(ref _loading, value); }
        }

        private IMvxAsyncCommand<GroupingLoadItem> _selectGroupingCommand;
        public IMvxAsyncCommand<GroupingLoadItem> SelectGroupingCommand
        {
            // Created on first access and reused after that, so every binding shares one command.
            get => _selectGroupingCommand ?? (_selectGroupingCommand = new MvxAsyncCommand<GroupingLoadItem>(OnGroupingSelected));
        }

        private IMvxAsyncCommand _addGroupingCommand;
        public IMvxAsyncCommand AddGroupingCommand
        => _addGroupingCommand ?? (_addGroupingCommand = new MvxAsyncCommand(OnAddGrouping));

        private readonly IDialogService _dialogService;
        private readonly IFileService _fileService;
        private readonly IDateTimeService _dateTimeService;

        public SelectGroupingViewModel(IDateTimeService dateTimeService, IDialogService dialogService, IFileService fileService, IMvxNavigationService navigationService) : base(navigationService)
        {
            _fileService = fileService;
            _dialogService = dialogService;
            _dateTimeService = dateTimeService;
        }

        public override async Task Initialize()
        {
            Loading = true;

            // get all files with coordinates to have grouping information
            var allMeasurementsRequest = _fileService.GetAllFiles();
            var allGroupingsRequest = _fileService.GetAllGroupings();

            // Both requests are started before this await, so they run concurrently. Reading
            // Result afterwards does not block, because both tasks have completed.
            await Task.WhenAll(new Task[] { allMeasurementsRequest, allGroupingsRequest });

            var allMeasurements = allMeasurementsRequest.Result;
            var allGroupings = allGroupingsRequest.Result;

            var groupings = new List<GroupingLoadItem>();
            // A file belongs to a grouping when its Grouping ID equals the grouping's ID. Max over
            // nullable dates skips nulls and yields null when no file matches. So a grouping with
            // no files falls back to its own CreatedAt for date, createdAt and modifiedAt, and
            // gets count 0 and every flag false.
            groupings.AddRange(allGroupings
                .Select(g => new GroupingLoadItem(
                        grouping: g,
                        date: allMeasurements.Where(m => m.Grouping?.ID == g.ID).Max(m => m.MeasurementDto?.GetDate()) ?? g.CreatedAt,
                        count: allMeasurements.Count(m => m.Grouping?.ID == g.ID),
                        createdAt: allMeasurements.Where(m => m.Grouping?.ID == g.ID).Max(m => m.MeasurementDto?.GetCreatedAt()) ?? g.CreatedAt,
                        modifiedAt: allMeasurements.Where(m => m.Grouping?.ID == g.ID).Max(m => m.MeasurementDto?.GetLastModified()) ?? g.CreatedAt,
                        isFilterable: false,
                        hasDrawings: allMeasurements.Any(m => m.Grouping?.ID == g.ID && (m.MeasurementDto?.HasLayers ?? false)),
                        hasBackground: allMeasurements.Any(m => m.Grouping?.ID == g.ID && (m.MeasurementDto?.IsFloorplan ?? false)),
                        hasNotes: allMeasurements.Any(m => m.Grouping?.ID == g.ID && (m.MeasurementDto?.HasBackground ?? false))
                ))
            );

            // Comparing y to x sorts by Date descending, so a later date comes first. A missing
            // Date counts as DateTime's default value, so such entries end up last.
            groupings.Sort((x, y) => y.Date.GetValueOrDefault().CompareTo(x.Date.GetValueOrDefault()));
            Groupings.AddRange(groupings);

            // notify to display items
            await base.RaisePropertyChanged(() => Groupings);

            Loading = false;

            // The base Initialize runs only after the list is filled and Loading is cleared.
            await base.Initialize();
        }

        private async Task OnAddGrouping()
        {
            // The length limit appears twice: as the argument formatted into the message and as
            // the dialog's character limit.
            string input = await _dialogService.ShowInput(
                title: Localisation.Select_Grouping_Dialog_Add_Title,
                message: string.Format(Localisation.Select_Grouping_Dialog_Add_Body, AppDeviceSettings.Max_Project_Name_Length),
                inputHint: Localisation.Select_Grouping_Dialog_Add_Input_Hint,
                positiveButton: Localisation.Save_key,
                negativeButton: Localisation.Cancel_key,
                character_limit: AppDeviceSettings.Max_Project_Name_Length,
                currentValue: "",
                inputType: InputType.Text);
            // A null or empty input makes AddGrouping return null. In that case nothing is
            // selected and the list stays open.
            var newGroup = await AddGrouping(input);

            if (newGroup != null)
            {
                await OnGroupingSelected(newGroup);
            }
        }

        private Task OnGroupingSelected(GroupingLoadItem grouping)
        {
            // Dereferences the item, so a null command parameter throws here.
            return CloseWithResult(grouping.Grouping);
        }

        private async Task<GroupingLoadItem> AddGrouping(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }

            // The trim happens after the emptiness check, so a name made only of spaces continues
            // here as an empty string.
            name = name.Trim();
            // The name comparison is exact and case-sensitive, and it only checks groupings
            // already in the list.
            var existing = Groupings.FirstOrDefault(x => x.Grouping?.Name == name);
            if (existing != null)
            {
                await _dialogService.ShowOkAsync(
                    title: Localisation.Select_Grouping_Dialog_Duplicate_Title,
                    message: string.Format(Localisation.Select_Grouping_Dialog_Duplicate_Body, name),
                    icon: DialogIcon.None,
                    orientation: Orientation.Vertical);

                // Returns the listed item, so the caller selects the existing grouping instead of
                // saving a second one with the same name.
                return Groupings.FirstOrDefault(x => x.Grouping?.Name == name);
            }

            var grouping = new Grouping
            {
                Name = name,
                CreatedAt = _dateTimeService.UtcNow
            };
            var added = await _fileService.SaveGrouping(grouping);
            // The return value is treated as a count of saved rows; zero or less means nothing was
            // stored, and null is returned.
            if (added > 0)
            {
                GroupingLoadItem selectableGrouping = new GroupingLoadItem(
                    grouping: grouping,
                    date: DateTime.UtcNow,
                    count: 0
                );
                // Index 0 keeps the newest-first order set up in Initialize.
                Groupings.Insert(0, selectableGrouping);
                await base.RaisePropertyChanged(() => Groupings);
                return selectableGrouping;
            }
            return null;
        }
    }
}
