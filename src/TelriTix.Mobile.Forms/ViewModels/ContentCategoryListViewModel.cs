/*
 * Loads the content categories for the country and persona taken from settings and exposes each
 * one, wrapped in a request object, as a bindable collection. InitAsync and the refresh command
 * both call LoadDataAsync, and the busy flag stops a refresh from starting while another is in
 * progress.
 */
using TelriTix.Mobile.Common.Models;
using TelriTix.Mobile.Common.Services.Interfaces;
using System;
using System.Linq;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Toolbox.Portable.Infrastructure;
using Toolbox.Portable.Mvvm;

namespace TelriTix.Mobile.Forms.ViewModels
{
    public class ContentCategoryListViewModel : BasePageViewModel
    {
        private IContentCategoryService _contentCategoryService =
            ServiceContainer.Resolve<IContentCategoryService>();
        private ISettingsService _settingsService = ServiceContainer.Resolve<ISettingsService>();
        
        /// <summary>
        /// These public fields are filled from settings in the constructor. Because they stay
        /// writable, changing them affects only the next load.
        /// </summary>
        public string Country;
        public string Persona;
        
        public Command RefreshCommand
        {
            get { return new Command(async () => await OnRefresh()); }
        }

        private ObservableCollection<ContentCategoryRequest> _contentCategoryRequests =
            new ObservableCollection<ContentCategoryRequest>();

        public ContentCategoryListViewModel()
        {
            Country = _settingsService.Country;
            Persona = _settingsService.Persona;
        }

        public ObservableCollection<ContentCategoryRequest> ContentCategoryRequests
        {
            get => _contentCategoryRequests;
            set => RaiseAndUpdate(ref _contentCategoryRequests, value);
        }

        public override Task InitAsync()
        {
            return LoadDataAsync();
        }
        
        private async Task OnRefresh()
        {
            // The finally block resets IsBusy even when loading throws, so later refreshes are not
            // blocked.
            if (IsBusy)
                return;

            try
            {
                IsBusy = true;
                await LoadDataAsync();
            }
            finally
            {
                IsBusy = false;
            }

        }

        private async Task LoadDataAsync()
        {
            var contentCategories = await _contentCategoryService.GetContentCategoriesAsync(Country, Persona);
            // A new collection is built and assigned through the property, so the setter's
            // RaiseAndUpdate runs instead of the field changing silently.
            ContentCategoryRequests = new ObservableCollection<ContentCategoryRequest>(contentCategories.Select(c =>
                new ContentCategoryRequest { ContentCategory = c }));
        }
    }
}
