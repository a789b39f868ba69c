/*
 * Chooses a settings-list cell template from the runtime type of each item. The constructor builds
 * the country and persona templates, and each one is a single bold black label in a horizontal
 * row. Each row's background binds to the item's BackgroundColor.
 */
using System;
using TelriTix.Mobile.Common.Models;
using Xamarin.Forms;

namespace TelriTix.Mobile.Forms.Converters
{
    public class SettingsTemplateSelector : DataTemplateSelector
    {
        public DataTemplate CountryRequestTemplate { get; set; }

        public DataTemplate PersonaRequestTemplate { get; set; }

        public DataTemplate FavouriteRequestTemplate { get; set; }

        public SettingsTemplateSelector()
        {
            CountryRequestTemplate = new DataTemplate(() =>
            {
                var stackLayout = new StackLayout {Orientation = StackOrientation.Horizontal};
               
                // The black colour is looked up each time a cell is created, not once when the
                // selector is built.
                var countryName = new Label { Margin = 20, FontAttributes = FontAttributes.Bold, FontSize = 15, TextColor = (Color)Application.Current.Resources["BlackColor"] };

                stackLayout.Children.Insert(0, countryName);


                countryName.SetBinding(Label.TextProperty, "CountryName");

                // call to bind the property
                stackLayout.SetBinding(VisualElement.BackgroundColorProperty, "BackgroundColor");

                return new ViewCell {View = stackLayout};
            });

            PersonaRequestTemplate = new DataTemplate(() =>
            {
                var stackLayout = new StackLayout { Orientation = StackOrientation.Horizontal };

                var personaName = new Label { Margin = 20, FontAttributes = FontAttributes.Bold, FontSize = 15 , TextColor = (Color)Application.Current.Resources["BlackColor"] };

                stackLayout.Children.Insert(0, personaName);

                personaName.SetBinding(Label.TextProperty, "PersonaName");

                stackLayout.SetBinding(VisualElement.BackgroundColorProperty, "BackgroundColor");

                return new ViewCell { View = stackLayout };
            });

         
        }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // Matching is by runtime type, and a null item matches no case and falls through to
            // the throw.
            switch (item)
            {
                case CountryRequest _:
                    return CountryRequestTemplate;
                case PersonaRequest _:
                    return PersonaRequestTemplate;
                case FavouriteRequest _:
                    return FavouriteRequestTemplate;
            }

            throw new InvalidOperationException("Items must be derived from CountryRequest");
        }
    }
}
