/*
 * Shows a column of worker time sheets in which each summary tile is followed by one tile per
 * detail record, built from lists the view model returns. Reloads come from MessagingCenter
 * messages sent by popups, form pages, main pages and the check-in view, from changes to the
 * TimeSheetType bindable property, and from pinch gestures. Most message handlers reset the view
 * model to page 1 and the "open" type. The main pages' "load more" messages instead advance the
 * page and append to the list. The loading flag drops messages that arrive while a load is
 * running, and taps and long presses on tiles are re-raised as this view's own events.
 */
using MR.Gestures;
using QuataTix.Assets.UIHelpers;
using QuataTix.Models;
using QuataTix.Models.Helpers;
using QuataTix.Services;
using QuataTix.ViewModels;
using QuataTix.ViewModels.Columns;
using QuataTix.Views.Phone;
using QuataTix.Views.Tablet;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuataTix.Views.Columns {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TimeSheetsColumnView : Xamarin.Forms.ContentView {
        /// <summary>
        /// Two-way bindable property with an empty-string default. Each change runs
        /// TimeSheetTypeChanged, which reloads page 1 for the new type.
        /// </summary>
        public static readonly BindableProperty TimeSheetTypeProperty =
            BindableProperty.Create(propertyName: "TimeSheetType", returnType: typeof(string), declaringType: typeof(TimeSheetsColumnView), defaultValue: "", defaultBindingMode: BindingMode.TwoWay, propertyChanged: TimeSheetTypeChanged);
        public string TimeSheetType { get { return (string)GetValue(TimeSheetTypeProperty); } set { SetValue(TimeSheetTypeProperty, value); } }

        /// <summary>
        /// Highest detail record Id shown so far across loads. It stays null until the first record
        /// is displayed, and records above the previous value are highlighted as new.
        /// </summary>
        public int? lastLoadedTimeSheetRecordId = null;
        /// <summary>
        /// Position in timeSheetsList.Children of the most recent record tile highlighted as new.
        /// </summary>
        public int? lastLoadedTimeSheetRecordIndex = null;

        /// <summary>
        /// Record Id carried by the phone form's update message. The record tile with this Id is
        /// drawn yellow when the list is rebuilt.
        /// </summary>
        int? _lastUpdatedTimeSheetId = null;

        /// <summary>
        /// Set by the handlers before a load starts and cleared at the end of
        /// DisplayTimeSheetsList. Messages that arrive while it is true are ignored.
        /// </summary>
        bool loading;

        TimeSheetsColumnViewModel _viewModel;

        public TimeSheetsColumnView() {
            InitializeComponent();

            // Holds Page and TimeSheetType, which every reload reads when fetching worker time
            // sheets.
            _viewModel = new TimeSheetsColumnViewModel();

            // Each refresh handler clears the tiles, switches to the "open" type at page 1 and
            // fetches again, so a newly added or edited item shows up at the top of the open list.
            MessagingCenter.Subscribe<TimeSheetRecordPopupView>(this, "new time sheet record added", async (sender) => {
                if (!loading) {
                    loading = true;
                    timeSheetsList.Children.Clear();
                    _viewModel.TimeSheetType = "open";
                    _viewModel.Page = 1;
                    await DisplayTimeSheetsList(_viewModel.GetWorkerTimeSheets());
                }
            });

            MessagingCenter.Subscribe<TimeSheetRecordPopupView>(this, "time sheet record updated", async (sender) => {
                if (!loading) {
                    loading = true;
                    timeSheetsList.Children.Clear();
                    _viewModel.TimeSheetType = "open";
                    _viewModel.Page = 1;
                    await DisplayTimeSheetsList(_viewModel.GetWorkerTimeSheets());
                }
            });

            MessagingCenter.Subscribe<TimeSheetSummaryPopupView>(this, "new daily time sheet added", async (sender) => {
                if (!loading) {
                    loading = true;
                    timeSheetsList.Children.Clear();
                    _viewModel.TimeSheetType = "open";
                    _viewModel.Page = 1;
                    await DisplayTimeSheetsList(_viewModel.GetWorkerTimeSheets());
                }
            });

            MessagingCenter.Subscribe<TimeSheetSummaryPopupView>(this, "daily time sheet updated", async (sender) => {
                if (!loading) {
                    loading = true;
                    timeSheetsList.Children.Clear();
                    _viewModel.TimeSheetType = "open";
                    _viewModel.Page = 1;
                    await DisplayTimeSheetsList(_viewModel.GetWorkerTimeSheets());
                }
            });

            // Advances Page and passes paginationLoad as true. Because Page is no longer 1, the
            // existing tiles are kept and new ones are appended, and an empty page leaves the list
            // unchanged.
            MessagingCenter.Subscribe<TabletMainPage>(this, "load more time sheets", async (sender) => {
                if(!loading) {
                    loading = true;
                    _viewModel.Page++;
                    await DisplayTimeSheetsList(_viewModel.GetWorkerTimeSheets(), true);
                }
            });

            MessagingCenter.Subscribe<PhoneTimeSheetRecordFormPage>(this, "new time sheet record added", async (sender) => {
                if (!loading) {
                    loading = true;
                    timeSheetsList.Children.Clear();
                    _viewModel.TimeSheetType = "open";
                    _viewModel.Page = 1;
                    await DisplayTimeSheetsList(_viewModel.GetWorkerTimeSheets());
                }
            });

            // This message also carries the updated record's Id. It is stored before the reload so
            // that record's tile is highlighted.
            MessagingCenter.Subscribe<PhoneTimeSheetRecordFormPage, int>(this, "time sheet record updated", async (sender, timeSheetId) => {
                if (!loading) {
                    loading = true;
                    _lastUpdatedTimeSheetId = timeSheetId;
                    timeSheetsList.Children.Clear();
                    _viewModel.TimeSheetType = "open";
                    _viewModel.Page = 1;
                    await DisplayTimeSheetsList(_viewModel.GetWorkerTimeSheets());
                }                
            });

            MessagingCenter.Subscribe<PhoneTimeSheetSummaryFormPage>(this, "new daily time sheet added", async (sender) => {
                if (!loading) {
                    loading = true;
                    timeSheetsList.Children.Clear();
                    _viewModel.TimeSheetType = "open";
                    _viewModel.Page = 1;
                    await DisplayTimeSheetsList(_viewModel.GetWorkerTimeSheets());
                }
            });

            MessagingCenter.Subscribe<PhoneTimeSheetSummaryFormPage>(this, "daily time sheet updated", async (sender) => {
                if (!loading) {
                    loading = true;
                    timeSheetsList.Children.Clear();
                    _viewModel.TimeSheetType = "open";
                    _viewModel.Page = 1;
                    await DisplayTimeSheetsList(_viewModel.GetWorkerTimeSheets());
                }
            });

            MessagingCenter.Subscribe<PhoneMainPage>(this, "load more time sheets", async (sender) => {
                if (!loading) {
                    loading = true;
                    _viewModel.Page++;
                    await DisplayTimeSheetsList(_viewModel.GetWorkerTimeSheets(), true);
                }
            });

            // Resets Page to 1 but still passes paginationLoad as true. A non-empty result redraws
            // the list from scratch, while an empty result keeps the current tiles instead of
            // clearing them.
            MessagingCenter.Subscribe<CheckInOutView>(this, "load more time sheets", async (sender) => {
                if (!loading) {
                    loading = true;
                    _viewModel.Page = 1;
                    await DisplayTimeSheetsList(_viewModel.GetWorkerTimeSheets(), true);
                }
            });

            // Builds a status filter and an optional week filter from the current type and the
            // sent date, then reloads page 1 through the view model's Read.
            MessagingCenter.Subscribe<PhoneMainPage, DateTime>(this, "read time sheets", async (sender, weekFirstDay) => {
                if (!loading) {
                    loading = true;
                    // statusId stays 0 when TimeSheetType is none of the three known strings, for
                    // example the empty default.
                    int statusId = 0;
                    switch (_viewModel.TimeSheetType) {
                        case "open": {
                                statusId = (int)TimeSheetStatus.Open;
                                break;
                            }
                        case "submitted": {
                                statusId = (int)TimeSheetStatus.Submitted;
                                break;
                            }
                        case "closed": {
                                statusId = (int)TimeSheetStatus.Closed;
                                break;
                            }
                    }

                    try {
                        var filtersList = new List<FilterModel> {
                            new FilterModel() {
                                Name = "statusId",
                                Values = new []{statusId.ToString() }
                               }
                        };

                        // The default DateTime means no week was chosen, so the week filter is
                        // added only for a real date. That date is written with
                        // DateTime.ToString(), which follows the current culture's format.
                        if (weekFirstDay != default(DateTime)) {
                            filtersList.Add(new FilterModel() {
                                Name = "date-week",
                                Values = new[] { weekFirstDay.ToString() }
                            });
                        }

                        var readModel = new ReadModel() {
                            Filters = filtersList
                        };

                        _viewModel.Page = 1;
                        await DisplayTimeSheetsList(_viewModel.Read(readModel));
                    }
                    catch (Exception) { 
                        loading = false;
                    }
                }
                
            });
        }


        /// <summary>
        /// Awaits the fetch, then for each summary adds its tile followed by one tile per detail
        /// record. Existing tiles are cleared only when Page is 1 and results exist. An empty
        /// result clears them only when paginationLoad is false, so page 2 coming back empty keeps
        /// page 1 on screen. A non-empty result on page 1 clears them before adding. Because
        /// loading is set before the first await, the flag is already true when control returns to
        /// a caller that does not await.
        /// </summary>
        public async Task DisplayTimeSheetsList(Task<List<TimeSheetListModel>> timesheetsTask, bool paginationLoad = false) {
            loading = true;
            var timesheets = await timesheetsTask;

            // Highlighting compares against this snapshot because the field rises inside the loop.
            // For example, with a previous maximum of 40 and records 41 and 42, both are
            // highlighted even though the field becomes 41 after the first.
            var tempLastLoadedTimeSheetRecordId = lastLoadedTimeSheetRecordId;

            if (timesheets != null && timesheets.Count() > 0) {
                if (_viewModel.Page == 1) {
                    timeSheetsList.Children.Clear();
                }
                for (var i = 0; i < timesheets.Count(); i++) {
                    var timeSheetTile = new TimeSheetSummaryGridTemplateContainer(timesheets[i]);
                    var grid = new TimeSheetSummaryGridTemplate(timesheets[i]);


                    timeSheetTile.BackgroundColor = (Color)Application.Current.Resources["timeSheetTileColor"];

                    // The tile becomes the sender, so subscribers to this view's events can see
                    // which tile was tapped or long-pressed.
                    timeSheetTile.Tapped += (s, e) => { OnTimeSheetSummaryTapped(s, e); };
                    timeSheetTile.LongPressing += (s, e) => { OnTimeSheetSummaryLongPressing(s, e); };

                    timeSheetTile.Children.Add(grid.GridTemplate);

                    timeSheetsList.Children.Add(timeSheetTile);

                    for (var j = 0; j < timesheets[i].TimeSheetDetails.Count(); j++) {
                        var gridRecordContainer = new TimeSheetRecordGridTemplateContainer(timesheets[i].TimeSheetDetails[j], timesheets[i].Date);
                        // "small", set by a pinch-in, selects the compact record template. Any
                        // other value uses the regular template.
                        if (timesheetRecordTileSize == "small") {
                            var gridRecordSmall = new TimeSheetRecordGridTemplateSmall(timesheets[i].TimeSheetDetails[j]);
                            gridRecordContainer.Children.Add(gridRecordSmall.GridTemplate);
                        }
                        else {
                            var gridRecord = new TimeSheetRecordGridTemplate(timesheets[i].TimeSheetDetails[j]);
                            gridRecordContainer.Children.Add(gridRecord.GridTemplate);
                        }
                        
                        gridRecordContainer.BackgroundColor = (Color)Application.Current.Resources["timeSheetRecordTileColor"];

                        // On the very first load the field is null, so nothing is highlighted.
                        // Afterwards, only records with an Id above the previous load's maximum
                        // turn yellow.
                        if (lastLoadedTimeSheetRecordId != null && timesheets[i].TimeSheetDetails[j].Id > tempLastLoadedTimeSheetRecordId) {
                            gridRecordContainer.BackgroundColor = Color.Yellow;
                            // Read before the tile is added, so it equals the index the new tile
                            // is about to take.
                            lastLoadedTimeSheetRecordIndex = timeSheetsList.Children.Count();
                        }

                        if(_lastUpdatedTimeSheetId != null && timesheets[i].TimeSheetDetails[j].Id == _lastUpdatedTimeSheetId) {
                            gridRecordContainer.BackgroundColor = Color.Yellow;
                        }

                        gridRecordContainer.Tapped += (s, e) => { OnTimeSheetRecordTapped(s, e); };

                        timeSheetsList.Children.Add(gridRecordContainer);

                        // A comparison against a null int? is always false, so the field is first
                        // set to 0. Otherwise it would never pick up a record Id.
                        if (lastLoadedTimeSheetRecordId == null) {
                            lastLoadedTimeSheetRecordId = 0;
                        }
                        // Keeps the running maximum. For example, records 5, 9 and 7 leave the
                        // field at 9.
                        if (timesheets[i].TimeSheetDetails[j].Id > lastLoadedTimeSheetRecordId) {
                            lastLoadedTimeSheetRecordId = timesheets[i].TimeSheetDetails[j].Id;
                        }
                    }
                }
            }
            else {
                if (!paginationLoad) {
                    timeSheetsList.Children.Clear();
                }
            }
            // Runs after both empty and non-empty results, so listeners hear "time sheets loaded"
            // after every completed load.
            loading = false;
            MessagingCenter.Send<TimeSheetsColumnView>(this, "time sheets loaded");
        }

        /// <summary>
        /// Static property-changed callback for TimeSheetType. It announces "started loading",
        /// resets to page 1 and sets the new type before fetching. It does not check loading, and
        /// the reload is not awaited.
        /// </summary>
        private static void TimeSheetTypeChanged(BindableObject bindable, object oldValue, object newValue) {

            var view = (TimeSheetsColumnView)bindable;
            MessagingCenter.Send<TimeSheetsColumnView>(view, "started loading");
            view._viewModel.Page = 1;
            view._viewModel.TimeSheetType = (string)newValue;
            view.DisplayTimeSheetsList(view._viewModel.GetWorkerTimeSheets());
        }

        /// <summary>
        /// These events re-raise tile gestures with the tapped tile as sender. They fire only when
        /// something has subscribed.
        /// </summary>
        public delegate void TimeSheetRecordTappedEventHandler(object sender, TapEventArgs e);
        public event TimeSheetRecordTappedEventHandler TimeSheetRecordTapped;

        public delegate void TimeSheetSummaryTappedEventHandler(object sender, TapEventArgs e);
        public event TimeSheetSummaryTappedEventHandler TimeSheetSummaryTapped;

        protected virtual void OnTimeSheetRecordTapped(object sender, TapEventArgs e) {
            TimeSheetRecordTapped?.Invoke(sender, e);
        }
        protected virtual void OnTimeSheetSummaryTapped(object sender, TapEventArgs e) {
            TimeSheetSummaryTapped?.Invoke(sender, e);
        }

        public delegate void TimeSheetSummaryLongPressingEventHandler(object sender, LongPressEventArgs e);
        public event TimeSheetSummaryLongPressingEventHandler TimeSheetSummaryLongPressing;
        protected virtual void OnTimeSheetSummaryLongPressing(object sender, LongPressEventArgs e) {
            TimeSheetSummaryLongPressing?.Invoke(sender, e);
        }

        /// <summary>
        /// Either "regular" or "small". It is set by the pinch gesture and read whenever record
        /// tiles are built.
        /// </summary>
        public string timesheetRecordTileSize = "regular";

        /// <summary>
        /// A TotalScale below 1 (pinching in), such as 0.8, selects small tiles, while 1 or more
        /// selects regular ones. The list is then rebuilt from page 1 without awaiting.
        /// </summary>
        private void TimeSheetsPinchResize(object sender, MR.Gestures.PinchEventArgs e) {
            if(e.TotalScale < 1) {
                timesheetRecordTileSize = "small";
            }
            else {
                timesheetRecordTileSize = "regular";
            }

            _viewModel.Page = 1;
            DisplayTimeSheetsList(_viewModel.GetWorkerTimeSheets());
        }

        /// <summary>
        /// Returns the date of the first child whose Bounds contain pos. Bounds are relative to
        /// timeSheetsList, so pos must be in the list's coordinates. A record tile gives the Date
        /// it was built with, and any other child is treated as a summary tile, giving its time
        /// sheet's Date. The method returns null when no child contains the point.
        /// </summary>
        public DateTime? GetTargetTimeSheetDate(Point pos) {
            for (int i = 0; i < timeSheetsList.Children.Count; i++) {
                var child = timeSheetsList.Children[i];
                if (child.Bounds.Contains(pos)) {
                    if (child.GetType() == typeof(TimeSheetRecordGridTemplateContainer)) {
                        return ((TimeSheetRecordGridTemplateContainer)child).Date;
                    }
                    else {
                        return ((TimeSheetSummaryGridTemplateContainer)child).TimeSheet.Date;
                    }
                }
            }
            return null;
        }
    }
}
