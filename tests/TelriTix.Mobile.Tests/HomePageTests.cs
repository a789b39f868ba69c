/*
 * drives the whole app through AppSession against the sync server. Each test starts the app with a
 * country and persona saved and waits for the first sync. It then works the home page's controls
 * and checks what the lists show, through Rows and the heart colours.
 */
using System.Linq;
using TelriTix.Mobile.Common.Services.Impl;
using TelriTix.Mobile.Forms.Views;
using Xamarin.Forms;
using Xunit;

namespace TelriTix.Mobile.Tests
{
    public class HomePageTests : AppSession
    {
        /// <summary>
        /// each row holds exactly one Button, its heart; the toggling test shows its TextColor is
        /// HeadingTextColor for a favourite and DarkGrayColor otherwise.
        /// </summary>
        private static Color[] Hearts(ListView list) => list.TemplatedItems.Select(cell => Views<Button>(((ViewCell)cell).View).Single().TextColor).ToArray();

        [Fact]
        public void Home_ShowsTitleGroupsAndBackground_WithTheSyncOverlayDuringTheFirstSync()
        {
            // saving the country and persona first makes startup open MainPage; the same settings
            // object later reports DataUpdated once the first sync is done.
            var settings = new SettingsService { Country = "United Kingdom", Persona = "Student" };
            var mainPage = Start<MainPage>();
            var home = Detail<HomeDetailsPage>();
            // the second child of the page's AbsoluteLayout is the sync overlay.
            var overlay = ((AbsoluteLayout)home.Content).Children[1];

            Assert.True(overlay.IsVisible);
            Assert.False(mainPage.IsEnabled);
            Until(() => !overlay.IsVisible);
            Assert.True(mainPage.IsEnabled);
            Assert.True(settings.DataUpdated);

            Assert.Equal("United Kingdom - Student", home.Title);
            // group headers count as rows too: the Favourites header, which is empty here, then
            // Popular and its items.
            Assert.Equal(new[] { "Favourites", "Popular", "Train Times", "Student Union", "IT Support" }, Rows(home.FindByName<ListView>("FavouritesList")));
            Assert.Equal("uk.jpg", ((FileImageSource)home.FindByName<Image>("HomePageBackGround").Source).File);
        }

        [Fact]
        public void Search_ShowsMatchesByNameOrCategory_UntilTheTextIsEmptyOrCleared()
        {
            StartSignedIn();
            var home = Detail<HomeDetailsPage>();
            var searchEntry = home.FindByName<Entry>("SearchEntry");
            var searchList = home.FindByName<ListView>("SearchList");
            var favouritesList = home.FindByName<ListView>("FavouritesList");

            // upper case still matches the Travel category, and the search list replaces the
            // favourites list while there is text.
            searchEntry.Text = "TRAVEL";
            Assert.True(searchList.IsVisible);
            Assert.False(favouritesList.IsVisible);
            Assert.Equal(new[] { "Train Times", "City Maps" }, Rows(searchList));
            Assert.All(Hearts(searchList), color => Assert.Equal(Resource("DarkGrayColor"), color));

            searchEntry.Text = "union";
            Assert.Equal(new[] { "Student Union" }, Rows(searchList));
            searchEntry.Text = "";
            Assert.False(searchList.IsVisible);
            Assert.True(favouritesList.IsVisible);

            searchEntry.Text = "maps";
            home.FindByName<Button>("ClearButton").SendClicked();
            Assert.Equal("", searchEntry.Text);
            Assert.False(searchList.IsVisible);
        }

        [Fact]
        public void Favourites_ToggleFromSearchAndWebPage_AndOutliveARestart()
        {
            StartSignedIn();
            var home = Detail<HomeDetailsPage>();
            var searchList = home.FindByName<ListView>("SearchList");
            home.FindByName<Entry>("SearchEntry").Text = "travel";

            // row 1 is City Maps; clicking its heart makes it a favourite listed under Favourites,
            // and a second click undoes both.
            Views<Button>(((ViewCell)searchList.TemplatedItems[1]).View).Single().SendClicked();
            Assert.Equal(new[] { Resource("DarkGrayColor"), Resource("HeadingTextColor") }, Hearts(searchList));
            Assert.Equal(new[] { "Favourites", "City Maps", "Popular" }, Rows(home.FindByName<ListView>("FavouritesList")).Take(3));
            Views<Button>(((ViewCell)searchList.TemplatedItems[1]).View).Single().SendClicked();
            Assert.Equal(new[] { Resource("DarkGrayColor"), Resource("DarkGrayColor") }, Hearts(searchList));
            Assert.Equal(new[] { "Favourites", "Popular" }, Rows(home.FindByName<ListView>("FavouritesList")).Take(2));

            home.FindByName<Entry>("SearchEntry").Text = "";
            // group 1 is Popular, and item 2 is its third entry, IT Support; the search is cleared
            // first so the favourites list is shown.
            home.FindByName<ListView>("FavouritesList").NotifyRowTapped(1, 2);
            Until(() => Detail<Page>() is WebPage);
            // the web page's single toolbar item is its heart; Activate turns heart.png into
            // fullheart.png and saves the name to Settings.
            var favourite = Detail<WebPage>().ToolbarItems.Single();
            Assert.Equal("heart.png", favourite.Icon.File);
            favourite.Activate();
            Assert.Equal("fullheart.png", favourite.Icon.File);
            Assert.Equal(new[] { "IT Support" }, Settings.Favourites);

            MainPage.SendBackButtonPressed();
            Until(() => Detail<Page>() is HomeDetailsPage);
            Assert.Equal(new[] { "Favourites", "IT Support", "Popular" }, Rows(home.FindByName<ListView>("FavouritesList")).Take(3));

            // restarting inside the same session keeps the home folder, so the favourite survives.
            StartSignedIn();
            Assert.Equal(new[] { "Favourites", "IT Support", "Popular" }, Rows(Detail<HomeDetailsPage>().FindByName<ListView>("FavouritesList")).Take(3));
        }
    }
}
