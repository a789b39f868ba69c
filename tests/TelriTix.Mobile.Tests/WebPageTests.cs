/*
 * Tests opening the Student Union link from the home favourites as an in-app WebPage, and whether
 * going back opens the drawer. OpenStudentUnion taps the favourite and waits for the WebPage, and
 * the test runs it once with OpenMenuOnBackNavigation on and once with it off.
 */
using TelriTix.Mobile.Forms.Views;
using Xamarin.Forms;
using Xunit;

namespace TelriTix.Mobile.Tests
{
    public class WebPageTests : AppSession
    {
        private WebPage OpenStudentUnion()
        {
            // The arguments are a group index and a row within that group, here the second row of
            // the second group.
            Detail<HomeDetailsPage>().FindByName<ListView>("FavouritesList").NotifyRowTapped(1, 1);
            Until(() => Detail<Page>() is WebPage);
            return Detail<WebPage>();
        }

        [Fact]
        public void WebPage_ShowsTheLink_AndGoingBackOpensTheMenuWhenTheSettingIsOn()
        {
            var mainPage = StartSignedIn();

            var webPage = OpenStudentUnion();
            Assert.Equal("Student Union", webPage.Title);
            Assert.Equal("https://example.org/union", ((UrlWebViewSource)webPage.FindByName<WebView>("Browser").Source).Url);
            Assert.Contains("Page: WebPage \"Student Union\"", Screen);

            mainPage.SendBackButtonPressed();
            Assert.IsType<HomeDetailsPage>(Detail<Page>());
            // Going back returns to home and, with the setting on, opens the drawer.
            Assert.True(mainPage.IsPresented);

            Settings.OpenMenuOnBackNavigation = false;
            // The drawer is closed first, so the later false check shows back did not open it.
            mainPage.IsPresented = false;
            OpenStudentUnion();
            mainPage.SendBackButtonPressed();
            Assert.IsType<HomeDetailsPage>(Detail<Page>());
            Assert.False(mainPage.IsPresented);
        }
    }
}
