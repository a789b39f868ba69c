/*
 * Builds the app's drawer-style main page and routes all navigation from it. At construction, a
 * null or empty country from the view model puts the settings page in the detail area; otherwise
 * the drawer list is bound to the view model and the home page is shown. The drawer buttons and
 * tapped list items hand off to a nested helper. The helper creates the target page and chooses
 * how to show it from the type of Application.Current.MainPage. Bar colours come from application
 * resources, or from the tapped category's own header colour.
 */
using System;
using System.Threading.Tasks;
using TelriTix.Mobile.Common.Models;
using TelriTix.Mobile.Forms.Converters;
using TelriTix.Mobile.Forms.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelriTix.Mobile.Forms.Views
{
    public partial class MainPage
    {
        ContentCategoryRequestDataTemplateSelector ContentCategoryRequestDataTemplateSelector { get; set; }
        private ContentCategoryListViewModel ViewModel { get; }
		
		public MainPage()
        {
            InitializeComponent();

            ContentCategoryRequestDataTemplateSelector =
                new ContentCategoryRequestDataTemplateSelector();
            ViewModel = new ContentCategoryListViewModel();
            ViewModel.InitAsync();
            
            // With no country, the drawer list, its template and both buttons are left unbound and
            // unwired, so the user starts on settings.
            if (string.IsNullOrEmpty(ViewModel.Country))
            {
                Detail =
                    new NavigationPage(Activator.CreateInstance(typeof(SettingsPage)) as Page)
                    {
                        BarBackgroundColor =
                            (Color) Application.Current.Resources["HeadingTextColor"],
                        BarTextColor = (Color) Application.Current.Resources["WhiteColor"]
                    };
            }
            else
            {
                BindingContext = ViewModel;
                NavigationDrawerList.SetBinding(ItemsView<Cell>.ItemsSourceProperty, "ContentCategoryRequests");
                NavigationDrawerList.SetBinding(ListView.RefreshCommandProperty, "RefreshCommand");
                // One-way, so the view model's IsBusy drives the pull-to-refresh spinner and the
                // list never writes back to it.
                NavigationDrawerList.SetBinding(ListView.IsRefreshingProperty, "IsBusy", BindingMode.OneWay);

                SettingsButton.Clicked += SettingsButton_Clicked;
                HomeButton.Clicked += HomeButton_Clicked;

                // Set after the bindings; the selector picks each drawer cell's template per
                // ContentCategoryRequest item.
                NavigationDrawerList.ItemTemplate = ContentCategoryRequestDataTemplateSelector;
                Detail =
                    new NavigationPage(Activator.CreateInstance(typeof(HomeDetailsPage)) as Page)
                    {
                        BarBackgroundColor =
                            (Color) Application.Current.Resources["HeadingTextColor"],
                        BarTextColor = (Color) Application.Current.Resources["WhiteColor"]
                    };
            }

            // Closes the drawer so the detail page is what shows first in either branch.
            IsPresented = false;
        }

        void SettingsButton_Clicked(object sender, EventArgs e)
        {
            // The returned task is discarded; the actual page change is queued onto the main
            // thread inside the helper.
            new NavigationHelper().NavigateToSettingsAsync();
        }

        void HomeButton_Clicked(object sender, EventArgs e)
        {
            new NavigationHelper().NavigateToHomeAsync();
        }

        private void NavigationDrawerList_OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            var item = e.Item as ContentCategoryRequest;
            // The category is used twice: it is passed into the CategoriesPage constructor and it
            // sets the navigation bar colour.
            new NavigationHelper().NavigateToCategoryAsync(item.ContentCategory);
        }

        ~MainPage()
        {
            // Detaches the drawer list's tap handler when the page is finalized.
            NavigationDrawerList.ItemTapped -= NavigationDrawerList_OnItemTapped;
        }
        
        /// <summary>
        /// Holds no state, so each click creates a new instance.
        /// </summary>
        class NavigationHelper
        {
            public Task NavigateToHomeAsync()
            {
                var page = Activator.CreateInstance(typeof(HomeDetailsPage)) as Page;
                return InternalNavigateToAsync(page, null, false);
            }

            public Task NavigateToSettingsAsync()
            {
                var page = Activator.CreateInstance(typeof(SettingsPage)) as Page;
                return InternalNavigateToAsync(page, null, false);
            }

            public Task NavigateToCategoryAsync(ContentCategory category)
            {
                var page = Activator.CreateInstance(typeof(CategoriesPage), category) as
                    Page;
                return InternalNavigateToAsync(page, category, false);
            }
            
            /// <summary>
            /// Awaits nothing, since every branch queues its work with BeginInvokeOnMainThread. The
            /// returned task therefore completes before the push or swap has run.
            /// </summary>
            private async Task InternalNavigateToAsync(Page page, ContentCategory contentCategory, bool modal,
                bool animated = true)
            {
                // A plain navigation root gets the page pushed onto its stack, after its bar is
                // recoloured.
                if (Application.Current.MainPage is NavigationPage navPage)
                {
                    SetHeaderBarColor(navPage, contentCategory);
                    Device.BeginInvokeOnMainThread(async () => { await navPage.PushAsync(page, animated); });
                }
                else if (Application.Current.MainPage is MasterDetailPage masterPage)
                {
                    // All three public callers pass false, so from a master-detail root the swap
                    // branch is the one taken.
                    if (modal)
                    {
                        var detail = masterPage.Detail as NavigationPage;
                        SetHeaderBarColor(detail, contentCategory);
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await detail.PushAsync(page, animated);
                            // Runs after the push finishes, so the drawer closes over the new
                            // page.
                            masterPage.IsPresented = false;
                        });
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() => SwapMasterDetailPage(masterPage, page, contentCategory));
                    }
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // Any other page is wrapped in a coloured NavigationPage before becoming
                        // the root, so a later call takes the first branch.
                        if (page is MasterDetailPage)
                        {
                            Application.Current.MainPage = page;
                        }
                        else
                        {
                            var navigationPage = new NavigationPage(page);
                            SetHeaderBarColor(navigationPage, contentCategory);
                            Application.Current.MainPage = navigationPage;
                        }
                    });
                }
            }

            private void SwapMasterDetailPage(MasterDetailPage masterPage, Page nextPage,
                ContentCategory contentCategory)
            {
                var navPage = new NavigationPage(nextPage);
                SetHeaderBarColor(navPage, contentCategory);
                // Runs on each Appearing of the new navigation page and closes the drawer. It
                // unsubscribes itself once the detail's stack holds a page. Because navPage starts
                // with nextPage as its root, the count is 1 on first appearance, so it usually
                // fires once.
                void DisposeHandler(object o, EventArgs args)
                {
                    masterPage.IsPresented = false;
                
                    var navStack = masterPage.Detail.Navigation.NavigationStack;
                    if (navStack != null && navStack.Count > 0)
                    {
                        navPage.Appearing -= DisposeHandler;
                    }
                }

                navPage.Appearing += DisposeHandler;
                
                // Assigned last, so the handler is attached before the page can appear.
                masterPage.Detail = navPage;
            }

            private void SetHeaderBarColor(NavigationPage page, ContentCategory contentCategory = null)
            {
                // A category's hex string is parsed, for example "#FF0000" gives red. Home and
                // settings pass no category and fall back to the HeadingTextColor resource.
                page.BarBackgroundColor = contentCategory != null ? Color.FromHex(contentCategory.HeaderBackgroundColour)
                    : (Color) Application.Current.Resources["HeadingTextColor"];
                page.BarTextColor = (Color) Application.Current.Resources["WhiteColor"];
            }
        }
    }
}
