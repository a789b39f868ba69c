/*
 * Loads the elements of one content category for the current country and persona and exposes each
 * one, wrapped in a request object, as a bindable collection. InitAsync and the refresh command
 * both go through LoadDataAsync, which replaces the whole collection. Refresh reloads using the
 * ContentCategory property, so that property must be set for refresh to use the category InitAsync
 * was given. LaunchApp tries an app link first and falls back to the plain link.
 */
using TelriTix.Mobile.Common.Models;
using TelriTix.Mobile.Common.Services.Interfaces;
using System;
using System.Linq;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Toolbox.Portable.Infrastructure;
using Toolbox.Portable.Mvvm;
using Toolbox.Portable.Services;

namespace TelriTix.Mobile.Forms.ViewModels
{
    public class ContentCategoryElementViewModel : BasePageViewModel
    {
        /// <summary>
        /// These are resolved in field initializers, which run before the constructor body, so
        /// _settingsService is ready when the constructor reads it.
        /// </summary>
        private IContentCategoryElementService _contentCategoryElementService =
            ServiceContainer.Resolve<IContentCategoryElementService>();
        private ISettingsService _settingsService = ServiceContainer.Resolve<ISettingsService>();
        private readonly ILaunchAppService _launchAppService;
        private ObservableCollection<ContentCategoryElementRequest> _contentCategoryElementRequests;

        public ContentCategoryElementViewModel()
        {
            _launchAppService = ServiceContainer.Resolve<ILaunchAppService>();
            _contentCategoryElementRequests = new ObservableCollection<ContentCategoryElementRequest>();
            // Country and Persona are read once here and are get-only, so later changes in
            // settings are not seen by this instance.
            Country = _settingsService.Country;
            Persona = _settingsService.Persona;
        }

        public ContentCategory ContentCategory { get; set; }

        public string Country { get; }
        
        public string Persona { get;  }

        public Command RefreshCommand
        {
            get { return new Command(async () => await OnRefresh()); }
        }
        
        public ObservableCollection<ContentCategoryElementRequest> ContentCategoryElementRequests
        {
            get => _contentCategoryElementRequests;
            set => RaiseAndUpdate(ref _contentCategoryElementRequests, value);
        }

        public Task InitAsync(ContentCategory contentCategory)
        {
            return LoadDataAsync(contentCategory);
        }

        private async Task OnRefresh()
        {
            // This skips a refresh while one is running, so overlapping refresh requests do not
            // load twice. The finally block clears the flag even if loading throws.
            if (IsBusy)
                return;

            try
            {
                IsBusy = true;
                await LoadDataAsync(ContentCategory);
            }
            finally
            {
                IsBusy = false;
            }

        }

        public async Task LoadDataAsync(ContentCategory contentCategory)
        {
            var contentCategoryElements = _contentCategoryElementService.GetContentCategoryElementsAsync(contentCategory, Country, Persona);
            var list = contentCategoryElements.Select(c =>
            {
                return new ContentCategoryElementRequest { ContentCategoryElement = c };
            });
            ContentCategoryElementRequests = new ObservableCollection<ContentCategoryElementRequest>(list);
        }

        /// <summary>
        /// Work out the correct scheme by:
        /// - Attempt to launch `appUri` first
        /// - If not realized, launch with `uri`.
        /// </summary>
        public async Task<bool> LaunchApp(string uri, string appUri = null)
        {
            bool result = false;

            // With appUri null, only one launch is tried. If the launch with appUri returns false,
            // a second call is made with uri alone.
            if (appUri != null)
            {
                result = await _launchAppService.LaunchApp(uri, appUri);
            }

            if (result == false)
            {
                result = await _launchAppService.LaunchApp(uri);
            }

            return result;
        }
    }
}
