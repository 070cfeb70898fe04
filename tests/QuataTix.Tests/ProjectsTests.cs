/*
 * Covers the projects column on the tablet dashboard. It checks the three tabs with paging and
 * pinch sizing, the empty state, and the project popup's edit, create, validation and refusal
 * paths. Tests seed or trim the demo tenant directly in the Store before logging in, then drive
 * the UI with Phone.Do. Tiles, TileGrid and IsHighlighted read the live view tree, so each call
 * reflects the latest render. Saved results are checked against the Store's project list and the
 * local SQLite acknowledgement table.
 */
using System.Linq;
using QuataTix.Assets.UIHelpers;
using QuataTix.Helpers;
using QuataTix.Server;
using QuataTix.Views.Tablet;
using SQLite;
using Syncfusion.XForms.ComboBox;
using Syncfusion.XForms.TextInputLayout;
using Xamarin.Forms;
using Xunit;
using Wire = QuataTix.Server.Wire;

namespace QuataTix.Tests
{
    /// <summary>
    /// Demo re-reads the tenant on each access. AddTeamProjects creates projects as the manager,
    /// numbered by the server from PRJ-1001 upward.
    /// </summary>
    public class ProjectsTests : AppTest
    {
        // Logs in on the tablet and declines the location popup the check-in column opens.
        void LogInTablet(string email = "worker@demo.example")
        {
            // email lets a test log in as the manager instead of the default worker.
            LogIn("tablet", email);
            Phone.Do("tap 3");
        }

        Tenant Demo => Store.GetTenant("demo");

        void AddTeamProjects(int count)
        {
            var manager = new Caller(Demo, Store.FindWorker("demo", "manager@demo.example"));
            for (var i = 1; i <= count; i++)
                Store.CreateProject(manager, new Wire.ProjectSubmitModel { ClientId = 3, Name = "Site inspection " + i });
        }

        ProjectGridTemplateContainer[] Tiles() =>
            Phone.Find<StackLayout>("projectsList").Children.OfType<ProjectGridTemplateContainer>().ToArray();

        /// <summary>
        /// Assumes the tile's first child is a Grid; the cast throws otherwise.
        /// </summary>
        static Grid TileGrid(ProjectGridTemplateContainer tile) => (Grid)tile.Children[0];

        // A highlighted tile carries the trigger that gives its colour back when the highlight ends (its colour may be mid-flash).
        static bool IsHighlighted(ProjectGridTemplateContainer tile) => TileGrid(tile).Triggers.Count > 0;

        bool IsPopupOpen() => Phone.Top is ProjectPopupView;

        [Fact]
        public void The_column_lists_my_projects_switches_tabs_pages_and_pinches()
        {
            AddTeamProjects(7);
            LogInTablet("manager@demo.example");

            // 8 = the manager's own PRJ-0004 plus the seven he just created.
            Assert.Equal(8, Tiles().Length); // the manager's own: PRJ-0004 and the seven he created
            Assert.Contains("PRJ-0004", Tiles().Select(t => t.Project.ProjectId));
            Phone.Do("tap teamTab");
            // The team tab shows a first page of 10 tiles. One scroll appends the rest, and the
            // tiles after the tenth are PRJ-1006 and PRJ-1007, 12 in all.
            Assert.Equal(10, Tiles().Length);
            Phone.Do("scroll projectsList");
            Assert.Equal(new[] { "PRJ-1006", "PRJ-1007" }, Tiles().Skip(10).Select(t => t.Project.ProjectId));

            Phone.Do("tap subordinateTab");
            Assert.Equal(new[] { "PRJ-0001", "PRJ-0002", "PRJ-0003", "PRJ-0005" }, Tiles().Select(t => t.Project.ProjectId));
            // Pinching below 1 shrinks each tile to 3 grid children; pinching above 1 grows it to
            // 6.
            Phone.Do("pinch projectsList 0.5");
            Assert.All(Tiles(), t => Assert.Equal(3, TileGrid(t).Children.Count));
            Phone.Do("pinch projectsList 1.5");
            Assert.All(Tiles(), t => Assert.Equal(6, TileGrid(t).Children.Count));
        }

        [Fact]
        public void A_worker_without_projects_sees_the_empty_message_and_no_subordinate_tab()
        {
            lock (Store.Sync)
                Demo.Projects.RemoveAll(p => p.AssignedToWorkerId == 1);
            LogInTablet();

            var screen = Phone.Screen();
            Assert.Contains("\"No projects to display.\"", screen);
            Assert.DoesNotContain("subordinateTab", screen);
        }

        [Fact]
        public void Tapping_a_project_acknowledges_it_and_saving_the_popup_updates_it_highlighted()
        {
            LogInTablet();
            // Tapping a tile stores its acknowledgement locally and opens the edit popup filled
            // from the project.
            Phone.Do("tap projectsList/0");

            using (var db = new SQLiteConnection(SxAppConfig.DatabaseLocation))
                Assert.Equal("PRJ-0001", db.ExecuteScalar<string>("select ProjectId from ProjectAcknowledgementModel"));
            var popup = Phone.Screen();
            Assert.Contains("title  Label  \"EDIT PROJECT:PRJ-0001\"", popup);
            Assert.Contains("projectNameEntry  Entry  \"Website Redesign\"", popup);
            Assert.Contains("clientText  Label  \"Northwind Traders\"", popup);
            Assert.Contains("completionDropdown  SfComboBox  \"40\"", popup);

            Phone.Do("type projectNameEntry Website Relaunch");
            Phone.Do("type descriptionEntry Public site and shop");
            Phone.Do("pick completionDropdown 60");
            var screen = Phone.Do("tap createBtn");

            var project = Demo.Projects.Single(p => p.Id == 1);
            // The saved name, description and completion are compared as one tuple against the
            // Store's project.
            Assert.Equal(("Website Relaunch", "Public site and shop", 60), (project.Name, project.Description, project.Completion));
            Assert.False(IsPopupOpen());
            Assert.Contains("\"PRJ-0001: Website Relaunch\"", screen);
            // After saving, the popup closes and the updated tile carries the highlight trigger.
            Assert.True(IsHighlighted(Tiles().Single(t => t.Project.Id == 1)));
            AssertFlashesOnTheUiThread(TileGrid(Tiles().Single(t => t.Project.Id == 1)));
            Phone.Do("pinch projectsList 0.5");
            // After the pinch re-lays out the tiles, the same project's tile must still flash on
            // the UI thread.
            AssertFlashesOnTheUiThread(TileGrid(Tiles().Single(t => t.Project.Id == 1)));
        }

        [Fact]
        public void Saving_after_paging_reloads_the_first_page_once()
        {
            AddTeamProjects(7);
            LogInTablet();
            Phone.Do("tap teamTab");
            // Paging past the first 10 team projects before saving sets up the reload check.
            Phone.Do("scroll projectsList");
            Phone.Do("tap projectsList/0");
            Phone.Do("type projectNameEntry Website Relaunch");
            var screen = Phone.Do("tap createBtn");

            Assert.Contains("\"PRJ-0001: Website Relaunch\"", screen);
            // Saving reloads just the first page: 10 tiles, all distinct, with no second reload
            // appending duplicates.
            Assert.Equal(10, Tiles().Length);
            Assert.Equal(10, Tiles().Select(t => t.Project.Id).Distinct().Count());
        }

        [Fact]
        public void The_action_menu_creates_a_project_and_the_column_highlights_it()
        {
            LogInTablet();
            Phone.Do("tap floatingActionBtn");
            Phone.Do("tap createNewProjectBtn");
            Phone.Do("type projectNameEntry Warehouse Survey");
            Phone.Do("pick clientDropdown Fabrikam Inc");
            Phone.Do("type descriptionEntry Survey the new warehouse");
            Phone.Do("pick completionDropdown 5");
            var screen = Phone.Do("tap createBtn");

            var project = Demo.Projects.Single(p => p.Name == "Warehouse Survey");
            // Client 3 is the Fabrikam Inc picked above, and the new project is assigned to the
            // logged-in worker 1.
            Assert.Equal((3, 1, 5), (project.ClientId, project.AssignedToWorkerId, project.Completion));
            Assert.False(IsPopupOpen());
            Assert.Contains("\"PRJ-1001: Warehouse Survey\"", screen);
            Assert.True(IsHighlighted(Tiles().Single(t => t.Project.Id == project.Id)));
        }

        [Fact]
        public void A_missing_name_client_or_completion_shows_the_error_and_sends_nothing()
        {
            LogInTablet();
            var count = Demo.Projects.Count;
            Phone.Do("tap floatingActionBtn");
            Phone.Do("tap createNewProjectBtn");
            // Submitting an empty form must show the error and colour the name and client fields
            // without calling the server.
            var screen = Phone.Do("tap createBtn");

            Assert.Contains("errorMessage  Label  \"Make sure all fields are filled out.\"", screen);
            Assert.Equal(Color.FromHex("FFA2A2"), Phone.Find<SfTextInputLayout>("projectNameEntryLayout").ContainerBackgroundColor);
            Assert.Equal(Color.FromHex("FFA2A2"), Phone.Find<SfComboBox>("clientDropdown").BackgroundColor);

            Phone.Do("type projectNameEntry Warehouse Survey");
            // A name alone is still not enough; the popup stays open.
            Phone.Do("tap createBtn");
            Assert.True(IsPopupOpen());
            Phone.Do("pick clientDropdown Fabrikam Inc");
            Phone.Do("pick completionDropdown 5");
            // Clear runs through Ui.Invoke because the combo box is a UI control. Clearing it
            // empties completion after a value was picked, and the save must refuse that too.
            Phone.Ui.Invoke(() => Phone.Find<SfComboBox>("completionDropdown").Clear()); // the combo box's clear button
            Phone.Do("tap createBtn");
            Assert.Equal(Color.FromHex("FFA2A2"), Phone.Find<SfComboBox>("completionDropdown").BackgroundColor);
            Assert.True(IsPopupOpen());
            // None of the refused attempts added a project.
            Assert.Equal(count, Demo.Projects.Count);
        }

        [Fact]
        public void A_project_the_server_refuses_shows_its_message_and_stays_open()
        {
            LogInTablet();
            Phone.Do("tap floatingActionBtn");
            Phone.Do("tap createNewProjectBtn");
            Phone.Do("type projectNameEntry Warehouse Survey");
            Phone.Do("pick clientDropdown Fabrikam Inc");
            lock (Store.Sync)
                Demo.Clients.RemoveAll(c => c.Id == 3);
            var screen = Phone.Do("tap createBtn");

            Assert.Contains("errorMessage  Label  \"Unknown client\"", screen);
            Assert.True(IsPopupOpen());
        }
    }
}
