/*
 * Builds and refreshes a column of project tiles from the view model's paged project list. It
 * reloads when the bound project type changes, when a pinch resizes the tiles, or when other pages
 * send reload, add, update or load-more messages. Every load goes through DisplayProjectsList,
 * which awaits the projects, reads acknowledgement times from the local SQLite database, and adds
 * one gesture-enabled tile container per project, clearing the list first on page 1. Tiles newer
 * than the previous load, or matching the last updated project, stay yellow until IsNewHighlighted
 * turns false. Tile gestures are re-raised as this view's own events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MR.Gestures;
using QuataTix.Models;
using QuataTix.Assets.UIHelpers;
using QuataTix.Views.Tablet;
using QuataTix.Views.Phone;
using QuataTix.ViewModels.Columns;
using QuataTix.Helpers;
using QuataTix.ViewModels.Tablet;
using SQLite;
using ContentView = Xamarin.Forms.ContentView;
using Grid = Xamarin.Forms.Grid;
using Label = Xamarin.Forms.Label;

namespace QuataTix.Views.Columns
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProjectsColumnView : ContentView
    {
        #region Instance Variables
        /// <summary>
        /// Holds Page, ProjectType, IsLoading and IsNewHighlighted, which the message handlers and
        /// DisplayProjectsList read and write between loads.
        /// </summary>
        public ProjectsColumnViewModel viewModel;
        /// <summary>
        /// Read only for the first entry of ProjectTypeOptions, which the reload and new-project
        /// handlers use to reset the project type.
        /// </summary>
        private TabletMainPageViewModel _tabletMainPageViewModel;
        /// <summary>
        /// Set by the "project updated" handlers and never cleared here, so that project's tile is
        /// highlighted again on every later load that contains it.
        /// </summary>
        private int? _lastUpdatedProjectId = null;
        /// <summary>
        /// Highest project Id seen by any load; null until the first non-empty load sets it to 0
        /// and then raises it, and it is the baseline for deciding which tiles count as new.
        /// </summary>
        public int? lastLoadedProjectId = null;
        public int? lastLoadedProjectIndex = null;
        /// <summary>
        /// Points at the last tile container highlighted as new during the most recent load that
        /// found one.
        /// </summary>
        public ProjectGridTemplateContainer lastLoadedProject = null;
        /// <summary>
        /// Either "small" or "regular", set by the pinch handler; it picks which tile template
        /// DisplayProjectsList builds.
        /// </summary>
        public string projectTileSize = "regular";
        #endregion

        #region Properties
        public string ProjectType { get { return (string)GetValue(ProjectTypeProperty); } set { SetValue(ProjectTypeProperty, value); } }
        public event ProjectLongPressingEventHandler ProjectLongPressing;
        public event ProjectLongPressedEventHandler ProjectLongPressed;
        public event ProjectDraggingEventHandler ProjectDragging;
        public event ProjectDroppedEventHandler ProjectDropped;
        public event ProjectTappedEventHandler ProjectTapped;
        #endregion

        #region Bindable Properties
        /// <summary>
        /// Changing the value through the binding calls ProjectTypeChanged, which reloads the list
        /// from page 1 for the new type.
        /// </summary>
        public static readonly BindableProperty ProjectTypeProperty =
            BindableProperty.Create(nameof(ProjectType), typeof(String), typeof(ProjectsColumnView), "",
                defaultBindingMode: BindingMode.TwoWay,
                propertyChanged: ProjectTypeChanged);
        #endregion

        #region Delegates
        public delegate void ProjectLongPressingEventHandler(object sender, LongPressEventArgs e);
        public delegate void ProjectLongPressedEventHandler(object sender, LongPressEventArgs e);
        public delegate void ProjectDraggingEventHandler(object sender, PanEventArgs e);
        public delegate void ProjectDroppedEventHandler(object sender, PanEventArgs e);
        public delegate void ProjectTappedEventHandler(object sender, TapEventArgs e);
        #endregion

        #region Constructors
        public ProjectsColumnView()
        {
            InitializeComponent();

            viewModel = new ProjectsColumnViewModel();
            
            _tabletMainPageViewModel = new TabletMainPageViewModel();

            // Writing viewModel.ProjectType directly does not touch the bindable ProjectType, so
            // ProjectTypeChanged is not triggered and only the awaited load below runs.
            MessagingCenter.Subscribe<TabletMainPage>(this, "reload projects list", async (sender) =>
            {
                this.viewModel.Page = 1;
                this.viewModel.ProjectType = _tabletMainPageViewModel.ProjectTypeOptions[0].Type;
                await DisplayProjectsList(this.viewModel.GetProjects());

                MessagingCenter.Send(this, "scroll to new project");
            });

            // Subscribe on new project added message
            MessagingCenter.Subscribe<ProjectPopupView>(this, "new project added", async (sender) =>
            {
                this.viewModel.Page = 1;
                this.viewModel.ProjectType = _tabletMainPageViewModel.ProjectTypeOptions[0].Type;
                await DisplayProjectsList(this.viewModel.GetProjects());

                MessagingCenter.Send(this, "scroll to new project");
            });

            // Unlike the reload and add handlers, this keeps the current project type and only
            // restarts at page 1 after recording which project to highlight.
            MessagingCenter.Subscribe<ProjectPopupView, int>(this, "project updated", async (sender, projectId) =>
            {
                this.viewModel.Page = 1;
                _lastUpdatedProjectId = projectId;
                await DisplayProjectsList(this.viewModel.GetProjects());
            });

            // Subscribe on new project added message
            MessagingCenter.Subscribe<PhoneProjectFormPage>(this, "new project added", async (sender) =>
            {
                this.viewModel.Page = 1;
                this.viewModel.ProjectType = _tabletMainPageViewModel.ProjectTypeOptions[0].Type;
                await DisplayProjectsList(this.viewModel.GetProjects());

                MessagingCenter.Send(this, "scroll to new project");
            });

            // Page is not reset here, so when Page is above 1 the list is not cleared and the
            // fetched page's tiles are added after the existing ones.
            MessagingCenter.Subscribe<PhoneProjectFormPage, int>(this, "project updated", async (sender, projectId) =>
            {
                _lastUpdatedProjectId = projectId;
                await DisplayProjectsList(this.viewModel.GetProjects());
            });

            MessagingCenter.Subscribe<TabletMainPage>(this, "load more projects", async (sender) =>
            {
                // Loads the next page only for non-personal types and when no load is running.
                // Otherwise it sends "projects loaded" at once, so the sender gets the same
                // completion message it would get after a load.
                if (this.viewModel.ProjectType != "personal" && !this.viewModel.IsLoading)
                {
                    this.viewModel.Page = this.viewModel.Page + 1;
                    await DisplayProjectsList(this.viewModel.GetProjects());
                }
                else
                {
                    MessagingCenter.Send(this, "projects loaded");
                }
            });

            // Restarts at page 1 but keeps whatever project type is currently set.
            MessagingCenter.Subscribe<PhoneMainPage>(this, "reload projects list", async (sender) =>
            {
                this.viewModel.Page = 1;
                await DisplayProjectsList(this.viewModel.GetProjects());
            });
        }
        #endregion

        #region Methods
        /// <summary>
        /// Sets IsLoading for the whole call. Setting IsNewHighlighted to false first fires the
        /// highlight triggers on tiles that are still shown, returning them to their priority
        /// colour.
        /// </summary>
        public async Task DisplayProjectsList(Task<List<ProjectModel>> projectsTask)
        {
            this.viewModel.IsLoading = true;
            this.viewModel.IsNewHighlighted = false;
            // Snapshot of the baseline taken before the loop raises it. For example, with a
            // baseline of 40 and incoming Ids 38, 41 and 42, the field ends at 42, but tiles 41
            // and 42 are both highlighted. On the very first load the snapshot is null, and a
            // lifted comparison with null is false, so nothing is highlighted as new.
            var lastProjectId = lastLoadedProjectId;

            var projectAcknowledgement = new List<ProjectAcknowledgementModel>();
            var projects = await projectsTask;

            using (SQLiteConnection conn = new SQLiteConnection(SxAppConfig.DatabaseLocation))
            {
                // CreateTable makes sure the acknowledgement table exists, so the read does not
                // fail on a fresh database; every row is loaded into memory.
                conn.CreateTable<ProjectAcknowledgementModel>();
                projectAcknowledgement = conn.Table<ProjectAcknowledgementModel>().ToList();
                conn.Close();
            }
            
            // A null or empty result shows a message only on page 1; on later pages the existing
            // tiles are left as they are.
            if (projects != null && projects.Count() > 0)
            {
                if (this.viewModel.Page == 1)
                {
                    projectsList.Children.Clear();
                }

                projectsList.HorizontalOptions = LayoutOptions.Start;
                projectsList.VerticalOptions = LayoutOptions.Start;
                
                // Starting from 0 lets the first Id become the baseline, because comparing an Id
                // with null is always false.
                if (!lastLoadedProjectId.HasValue)
                {
                    lastLoadedProjectId = 0;
                }

                for (var i = 0; i < projects.Count(); i++)
                {
                    DateTime timeReference;
                    // Uses the project's acknowledgement time when a row matches its ProjectId.
                    // Otherwise it falls back to one day before Modified, so a project modified at
                    // noon gets noon of the previous day as its reference time.
                    if (projectAcknowledgement != null && projectAcknowledgement.Count > 0 
                        && projectAcknowledgement.Where(x => x.ProjectId == projects[i].ProjectId) != null
                        && projectAcknowledgement.Where(x => x.ProjectId == projects[i].ProjectId).Count() > 0)
                    {
                        timeReference = projectAcknowledgement.Where(x => x.ProjectId == projects[i].ProjectId).FirstOrDefault().AcknowledgedOn;
                    }
                    else
                    {
                        timeReference = projects[i].Modified.AddDays(-1);
                    }

                    if (projects[i].Id > lastLoadedProjectId)
                    {
                        lastLoadedProjectId = projects[i].Id;
                    }
                    
                    var projectsGridTemplateContainer = new ProjectGridTemplateContainer(projects[i]);

                    if (projectTileSize == "small")
                    {
                        var projectsGridTemplateSmall = new ProjectGridTemplateSmall(projects[i], timeReference);
                        projectsGridTemplateContainer.Children.Add(projectsGridTemplateSmall.GridTemplate);
                    }
                    else
                    {
                        var projectsGridTemplate = new ProjectGridTemplate(projects[i], timeReference);
                        projectsGridTemplateContainer.Children.Add(projectsGridTemplate.GridTemplate);
                    }

                    // Compares against the snapshot, not the running maximum, so every project
                    // above the previous baseline is treated as new.
                    if (lastLoadedProjectId.HasValue && projects[i].Id > lastProjectId)
                    {
                        this.viewModel.IsNewHighlighted = true;
                        lastLoadedProject = projectsGridTemplateContainer;
                        // Keeps the tile's priority colour so the trigger added by
                        // HighlightProject can restore it.
                        var originalTileColor = Color.FromHex(projects[i].PriorityColor);
                        HighlightProject(projectsGridTemplateContainer.Children[0] as Grid, originalTileColor);
                    }

                    if (_lastUpdatedProjectId.HasValue && projects[i].Id == _lastUpdatedProjectId)
                    {
                        this.viewModel.IsNewHighlighted = true;     
                        var originalTileColor = Color.FromHex(projects[i].PriorityColor);
                        HighlightProject(projectsGridTemplateContainer.Children[0] as Grid, originalTileColor);
                    }
                    
                    // Each container's gestures are forwarded through the On methods, so
                    // subscribers see the tile container as the sender.
                    projectsGridTemplateContainer.LongPressing += (s, e) => OnProjectLongPressing(s, e);
                    projectsGridTemplateContainer.Panning += (s, e) => OnProjectDragging(s, e);
                    projectsGridTemplateContainer.Panned += (s, e) => OnProjectDropped(s, e);
                    projectsGridTemplateContainer.Tapped += (s, e) => OnProjectTapped(s, e);
                    projectsGridTemplateContainer.LongPressed += (s, e) => OnProjectLongPressed(s, e);

                    projectsList.Children.Add(projectsGridTemplateContainer);
                }
            }
            else
            {
                if (this.viewModel.Page == 1)
                {
                    var label = new Label
                    {
                        Text = "No projects to display.",
                        TextColor = Color.Black,
                        FontSize = 20
                    };

                    // Centres the layout so the single label sits in the middle instead of the
                    // top-left corner.
                    projectsList.HorizontalOptions = LayoutOptions.Center;
                    projectsList.VerticalOptions = LayoutOptions.Center;
                    projectsList.Children.Clear();
                    projectsList.Children.Add(label);
                }
            }

            // Sent after either branch finishes, and before IsLoading is cleared.
            MessagingCenter.Send(this, "projects loaded");
            this.viewModel.IsLoading = false;
        }

        /// <summary>
        /// The static callback for ProjectType changes. The load is started but not awaited, so it
        /// returns while the projects are still being fetched. "started loading" is sent before the
        /// load begins.
        /// </summary>
        static void ProjectTypeChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var sender = (ProjectsColumnView)bindable;
            MessagingCenter.Send(sender, "started loading");
            sender.viewModel.Page = 1;
            sender.viewModel.ProjectType = (string) newValue;
            sender.DisplayProjectsList(sender.viewModel.GetProjects());
        }

        // When your own custom event needs to be fired:
        protected virtual void OnProjectLongPressing(object sender, LongPressEventArgs e)
        {
            ProjectLongPressing?.Invoke(sender, e);
        }

        protected virtual void OnProjectLongPressed(object sender, LongPressEventArgs e)
        {
            ProjectLongPressed?.Invoke(sender, e);
        }

        protected virtual void OnProjectDragging(object sender, PanEventArgs e)
        {
            ProjectDragging?.Invoke(sender, e);
        }

        protected virtual void OnProjectDropped(object sender, PanEventArgs e)
        {
            ProjectDropped?.Invoke(sender, e);
        }

        protected virtual void OnProjectTapped(object sender, TapEventArgs e)
        {
            ProjectTapped?.Invoke(sender, e);
        }

        /// <summary>
        /// Any total scale below 1 (a pinch in, such as 0.8) selects small tiles, and 1 or above,
        /// such as 1.2, selects regular ones. The list is then rebuilt from page 1 without awaiting
        /// the load.
        /// </summary>
        private void ProjectsPinchResize(object sender, MR.Gestures.PinchEventArgs e)
        {
            if (e.TotalScale < 1)
            {
                projectTileSize = "small";
            }
            else
            {
                projectTileSize = "regular";
            }

            viewModel.Page = 1;
            DisplayProjectsList(viewModel.GetProjects());
        }

        /// <summary>
        /// Paints the tile yellow now and adds a DataTrigger bound to IsNewHighlighted. The caller
        /// has already set that flag to true, so the trigger stays inactive until the next load
        /// sets it to false, and then the setter puts back the original priority colour.
        /// </summary>
        private void HighlightProject(Grid projectGridTemplate, Color originalTileColor)
        {
            var binding = new Binding
            {
                Source = this.viewModel,
                Path = "IsNewHighlighted"
            };

            var dataTrigger = new DataTrigger(typeof(Grid))
            {
                Binding = binding,
                Value = false,
            };

            var setter = new Setter
            {
                Property = Grid.BackgroundColorProperty,
                Value = originalTileColor
            };

            dataTrigger.Setters.Add(setter);
            projectGridTemplate.Triggers.Add(dataTrigger);
            projectGridTemplate.BackgroundColor = Color.Yellow;
        }
        #endregion
    }
}
