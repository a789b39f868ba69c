/*
 * Builds the master menu on initialisation: two entries, Settings and Logout, each pairing a
 * localised AppResources title with the page type to open.
 */
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using TelriTix.Mobile.Common.Models;
using TelriTix.Mobile.Forms.Resources;
using TelriTix.Mobile.Forms.Views;

namespace TelriTix.Mobile.Forms.ViewModels
{
    public class MainViewModel : BasePageViewModel
    {
        public ObservableCollection<MasterPageItem> MenuList { get; set; }

        public override Task InitAsync()
        {
            MenuList = new ObservableCollection<MasterPageItem>(
                    new[]
                    {
                        new MasterPageItem { Title = AppResources.Settings, TargetType = typeof(SettingsPage) },
                        new MasterPageItem { Title = AppResources.Logout, TargetType = typeof(CategoriesPage) },
                    });

            // The returned task only completes with the list; views bind to MenuList.
            return Task.FromResult(MenuList);

        }
    }
}
