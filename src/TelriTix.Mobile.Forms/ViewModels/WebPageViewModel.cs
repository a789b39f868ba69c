/*
 * Tracks whether one content element is a favourite for a web page and exposes the matching heart
 * icon file name. The constructor picks the first icon from the stored favourites. UpdateFavourite
 * toggles membership by element name, swaps the icon and writes the edited list back to settings.
 */
using System.Collections.Generic;
using System.Linq;
using Toolbox.Portable.Infrastructure;
using TelriTix.Mobile.Common.Models;
using TelriTix.Mobile.Common.Services.Interfaces;
using Toolbox.Portable.Services;

namespace TelriTix.Mobile.Forms.ViewModels
{
    public class WebPageViewModel : BasePageViewModel
    {
        private readonly ISettingsService _settingsService          = ServiceContainer.Resolve<ISettingsService>();
        public  readonly IBaseUrl         _baseUrlService           = ServiceContainer.Resolve<IBaseUrl>();
        private readonly string           favouriteIcon        = "fullheart.png";
        private readonly string           nonFavouriteIcon     = "heart.png";
        /// <summary>
        /// Starts as the non-favourite icon until the constructor sets it.
        /// </summary>
        private          string           _favouriteIcon       = "heart.png";

        public WebPageViewModel(ContentCategoryElement categoryElement)
        {
            FavouriteIcon = _settingsService.Favourites.Contains(categoryElement.Name) ? favouriteIcon : nonFavouriteIcon;
        }

        public string FavouriteIcon
        {
            get => _favouriteIcon;
            set => RaiseAndUpdate(ref _favouriteIcon, value);
        }

        public void UpdateFavourite(ContentCategoryElement categoryElement)
        {
            var favouritesList = _settingsService.Favourites;

            if (_settingsService.Favourites.Contains(categoryElement.Name))
            {
                FavouriteIcon = nonFavouriteIcon;
                favouritesList.Remove(categoryElement.Name);
            }
            else
            {
                FavouriteIcon = favouriteIcon;
                favouritesList.Add(categoryElement.Name);
            }

            // The edited list is assigned back through the Favourites setter so settings receive
            // the change, the same step HomePageViewModel.Favourite takes.
            _settingsService.Favourites = favouritesList;
        }
    }
}
