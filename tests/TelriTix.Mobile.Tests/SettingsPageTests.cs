/*
 * Tests of the settings page. On first run, the user must pick a country and then a persona before
 * Done replaces the main page with one showing the home page. A later visit to settings syncs
 * again once a connection appears. Selections are read back through Settings, and refusals show as
 * Alert lines in the Screen text.
 */
using System.Linq;
using Plugin.Connectivity;
using TelriTix.Mobile.Common.Services.Impl;
using TelriTix.Mobile.Forms.Views;
using Xamarin.Forms;
using Xunit;

namespace TelriTix.Mobile.Tests
{
    public class SettingsPageTests : AppSession
    {
        [Fact]
        public void FirstRun_ChoosesCountryAndPersona_BeforeHomeOpens()
        {
            var mainPage = Start<MainPage>();
            var settingsPage = Detail<SettingsPage>();
            var locations = settingsPage.FindByName<ListView>("LocationList");
            var personae = settingsPage.FindByName<ListView>("PersonaList");
            // The rows and the Done item are used only after loading stops.
            Until(() => !settingsPage.FindByName<ActivityIndicator>("ActivityIndicator").IsRunning);
            var done = settingsPage.ToolbarItems.Single(t => t.Text == "Done");
            Assert.Equal(new[] { "United Kingdom", "France" }, Rows(locations));

            // Done with no location chosen only raises an alert.
            done.Activate();
            Until(() => Screen.Contains("Alert: Select Location"));

            // Choosing United Kingdom sets that country's background image straight away.
            locations.NotifyRowTapped(0);
            Assert.Equal("uk.jpg", Settings.BackgroundImage);
            personae.NotifyRowTapped(1);
            Assert.Equal("Staff", Settings.Persona);
            // Switching to France clears the chosen persona and resets the background to
            // splash.jpg.
            locations.NotifyRowTapped(1);

            Assert.Equal("France", Settings.Country);
            Assert.Equal("splash.jpg", Settings.BackgroundImage);
            Assert.Empty(Settings.Persona ?? "");
            // The United Kingdom row gets GhostWhiteColor and the France row gets LightGrayColor.
            Assert.Equal(new[] { Resource("GhostWhiteColor"), Resource("LightGrayColor") }, locations.TemplatedItems.Select(c => ((ViewCell)c).View.BackgroundColor));
            // The persona list now shows France's personae.
            Assert.Equal(new[] { "Student", "Visitor" }, Rows(personae));
            done.Activate();
            Until(() => Screen.Contains("Alert: Select Persona"));
            // The refused Done keeps the same main page.
            Assert.Same(mainPage, MainPage);

            personae.NotifyRowTapped(0);
            done.Activate();

            Assert.Equal("Student", Settings.Persona);
            // A valid Done replaces the main page, so the wait is on a different instance.
            Until(() => MainPage != mainPage);
            Assert.IsType<HomeDetailsPage>(Detail<Page>());
        }

        [Fact]
        public void SettingsPage_SyncsAgainWhenConnected_AndRefreshesItsListsAndTheMenu()
        {
            // This instance is also polled below for DataUpdated.
            var settings = new SettingsService { Country = "United Kingdom", Persona = "Student" };
            CrossConnectivity.Current.IsConnected = false;
            var mainPage = Start<MainPage>();
            var menu = mainPage.FindByName<ListView>("NavigationDrawerList");
            // An offline start with a country and persona set leaves the drawer empty.
            Assert.Empty(menu.TemplatedItems);

            CrossConnectivity.Current.IsConnected = true;
            mainPage.FindByName<Button>("SettingsButton").SendClicked();
            // Connecting and opening settings must both sync and fill the menu.
            Until(() => settings.DataUpdated && Rows(menu).Length > 0);

            var settingsPage = Detail<SettingsPage>();
            Until(() => !settingsPage.FindByName<Label>("ProgressLabel").IsVisible);
            Assert.Equal(new[] { "United Kingdom", "France" }, Rows(settingsPage.FindByName<ListView>("LocationList")));
            Assert.Equal(new[] { "Campus Life", "Travel Info", "Help Desk" }, Rows(menu));
        }
    }
}
