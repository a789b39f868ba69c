/*
 * Tests of the navigation drawer and the category pages in a signed-in session. They tap list rows
 * and buttons, then wait on the page shown in the detail and on the Screen text. OpenCategory is
 * shared by both tests: it maps a category title to its row in the drawer, taps that row, and
 * returns the page only once the detail shows that category. The checks cover row titles and
 * order, drawer and bar colours, background image files, and the Open, Cannot open and Event lines
 * logged when elements are tapped.
 */
using System.IO;
using System.Linq;
using TelriTix.Mobile.Forms.Views;
using Xamarin.Forms;
using Xunit;

namespace TelriTix.Mobile.Tests
{
    public class MenuAndCategoryTests : AppSession
    {
        private CategoriesPage OpenCategory(MainPage mainPage, string name)
        {
            var menu = mainPage.FindByName<ListView>("NavigationDrawerList");
            // The row index is the title's position among the drawer rows, so "Travel Info" gives
            // 1 in the order asserted below.
            menu.NotifyRowTapped(Rows(menu).ToList().IndexOf(name));
            // The wait also matches the title, not just the page type, so it cannot end on a
            // CategoriesPage already showing another category.
            Until(() => MainPage is MasterDetailPage master && master.Detail is NavigationPage nav && nav.CurrentPage is CategoriesPage page && page.Title == name);
            return Detail<CategoriesPage>();
        }

        [Fact]
        public void Menu_ListsLiveCategoriesInOrder_AndSwapsDetail()
        {
            var mainPage = StartSignedIn();

            var menu = mainPage.FindByName<ListView>("NavigationDrawerList");
            Assert.Equal(new[] { "Campus Life", "Travel Info", "Help Desk" }, Rows(menu));
            // The first drawer row, Campus Life, holds exactly one BoxView, coloured with that
            // category's colour.
            Assert.Equal(Color.FromHex("#3366CC"), Views<BoxView>(((ViewCell)menu.TemplatedItems[0]).View).Single().Color);
            OpenCategory(mainPage, "Travel Info");
            // Opening a category recolours the detail's navigation bar with that category's
            // colour.
            Assert.Equal(Color.FromHex("#FF8800"), ((NavigationPage)mainPage.Detail).BarBackgroundColor);
            mainPage.IsPresented = true; // the drawer is open when the app goes to the background and comes back
            // Swapping the application's main page out and back in must leave the drawer open.
            Application.Current.MainPage = new ContentPage();
            Application.Current.MainPage = mainPage;
            Assert.True(mainPage.IsPresented);

            mainPage.FindByName<Button>("SettingsButton").SendClicked();
            // The test waits for the settings page's activity indicator to stop before pressing
            // Home.
            Until(() => Detail<Page>() is SettingsPage settingsPage && !settingsPage.FindByName<ActivityIndicator>("ActivityIndicator").IsRunning);
            mainPage.FindByName<Button>("HomeButton").SendClicked();
            Until(() => Detail<Page>() is HomeDetailsPage);
            // Back on the home page, the bar colour returns to the app resource rather than the
            // last category's colour.
            Assert.Equal(Resource("HeadingTextColor"), ((NavigationPage)mainPage.Detail).BarBackgroundColor);
        }

        [Fact]
        public void CategoryPage_ListsItsLiveElements_AndOpensEachKindOfLink()
        {
            var mainPage = StartSignedIn();
            var travel = OpenCategory(mainPage, "Travel Info");
            var elements = travel.FindByName<ListView>("contentcategoryelementlistView");

            Assert.Equal(new[] { "City Maps", "Train Times" }, Rows(elements));
            // The background path is built under SyncData/Images, and the file must exist on disk.
            var background = ((FileImageSource)travel.FindByName<Image>("ContentcategoryBackGround").Source).File;
            Assert.Equal(Path.Combine(SyncData, "Images", "travel.png"), background);
            Assert.True(File.Exists(background));

            elements.NotifyRowTapped(1);
            Until(() => Screen.Contains("Open: https://example.com/trains"));
            // The event line carries the element id, its category key, the link flag and the
            // signed-in location and persona.
            Assert.Contains("Event: travel_info - Train Times {id=e1, category=travel_info, isLink=True, location=United Kingdom, persona=Student}", Screen);
            elements.NotifyRowTapped(0);
            Until(() => Screen.Contains("Open: https://example.com/maps"));
            // Tapping City Maps produces both a Cannot open line for the custom scheme and an Open
            // line for the https address.
            Assert.Contains("Cannot open: telritix-maps://open", Screen);

            var campus = OpenCategory(mainPage, "Campus Life");
            // Campus Life's first element opens inside the app as a WebPage titled with the
            // element name.
            campus.FindByName<ListView>("contentcategoryelementlistView").NotifyRowTapped(0);
            Until(() => Detail<Page>() is WebPage page && page.Title == "Student Union");
            Assert.Contains("Event: campus_life - Student Union {id=e4", Screen);
        }
    }
}
