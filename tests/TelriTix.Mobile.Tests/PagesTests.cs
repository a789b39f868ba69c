/*
 * Tests that each page builds from its XAML with its named elements, and that translation returns
 * text for the culture reported by the registered localize service. The constructor starts
 * MainPage offline before every test, so pages can be created with an application in place.
 * FixedCulture replaces the localize service so the culture is fixed at fr-FR.
 */
using System.Globalization;
using System.Linq;
using Plugin.Connectivity;
using TelriTix.Mobile.Common.Models;
using TelriTix.Mobile.Forms.Extensions;
using TelriTix.Mobile.Forms.ViewModels;
using TelriTix.Mobile.Forms.Views;
using Toolbox.Portable.Infrastructure;
using Toolbox.Portable.Services;
using Xamarin.Forms;
using Xunit;

namespace TelriTix.Mobile.Tests
{
    public class PagesTests : AppSession
    {
        public PagesTests()
        {
            CrossConnectivity.Current.IsConnected = false;
            Start<MainPage>();
        }

        [Fact]
        public void EveryPage_IsMadeFromItsXaml_WithItsNamedElements()
        {
            // StartupPage's two named images must be real Image views, not just any view.
            Assert.All(new[] { "BackgroundImage", "LogoImage" }, name => Assert.IsType<Image>(new StartupPage().FindByName<Image>(name)));
            Assert.All(new[] { "NavigationDrawerList", "HomeButton", "SettingsButton" }, name => Assert.NotNull(new MainPage().FindByName<View>(name)));
            Assert.All(new[] { "LocationList", "PersonaList", "ProgressLabel", "ActivityIndicator" }, name => Assert.NotNull(new SettingsPage().FindByName<View>(name)));
            Assert.All(new[] { "HomePageBackGround", "SearchEntry", "ClearButton", "FavouritesList", "SearchList" }, name => Assert.NotNull(new HomeDetailsPage().FindByName<View>(name)));
            // The category needs a name and a background image for its page to build.
            var categoriesPage = new CategoriesPage(new ContentCategory { Name = "Travel", BackgroundImage = "travel.png" });
            Assert.All(new[] { "ContentcategoryBackGround", "contentcategoryelementlistView" }, name => Assert.NotNull(categoriesPage.FindByName<View>(name)));
        }

        [Fact]
        public void Translate_GivesAppResourcesStrings_InTheDevicesCulture_AndOtherKeysAsThemselves()
        {
            ServiceContainer.Register<ILocalizeService>(new FixedCulture(new CultureInfo("fr-FR")));

            // Under fr-FR the page title is still the English text "Settings".
            Assert.Equal("Settings", new SettingsPage().Title);
            Assert.Equal("Menu", new TranslateExtension { Text = "Menu" }.ProvideValue(null));
            Assert.Equal("Updating Data", new TranslateExtension { Text = "Updating Data" }.ProvideValue(null));
            // An extension with no Text yields an empty string.
            Assert.Equal("", new TranslateExtension().ProvideValue(null));

            var viewModel = new MainViewModel();
            // InitAsync is not awaited, and the menu list is read straight after the call.
            viewModel.InitAsync();
            Assert.Equal(new[] { "Settings", "Logout" }, viewModel.MenuList.Select(m => m.Title));
            // Logout's target type is CategoriesPage, as asserted here.
            Assert.Equal(new[] { typeof(SettingsPage), typeof(CategoriesPage) }, viewModel.MenuList.Select(m => m.TargetType));
        }

        /// <summary>
        /// Returns the culture given at construction on every call, whatever the device culture.
        /// </summary>
        private class FixedCulture : ILocalizeService
        {
            private readonly CultureInfo _culture;

            public FixedCulture(CultureInfo culture) => _culture = culture;

            public CultureInfo GetCurrentCultureInfo() => _culture;
        }
    }
}
