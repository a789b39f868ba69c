using System.Collections.ObjectModel;
using TelriTix.Mobile.Common.Models;

namespace TelriTix.Mobile.Forms.ViewModels
{
    public partial class HomePageViewModel
    {
        /// <summary>
        /// These have no initialiser, so they stay null until a load or search assigns them.
        /// </summary>
        private ObservableCollection<ContentCategoryElementRequest> _favouriteRequests;
        private ObservableCollection<ContentCategoryElementRequest> _searchRequests;
        private ObservableCollection<ContentCategoryElementRequest> _popularRequests;

        /// <summary>
        /// Never replaced, only cleared and refilled, so the ListView keeps the instance it was
        /// bound to.
        /// </summary>
        public ObservableCollection<Grouping> GroupedList { get; } = new ObservableCollection<Grouping>();
    }
}
