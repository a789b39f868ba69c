/*
 * Supplies one cell template for ContentCategoryElementRequest items and returns it for every
 * item. The constructor reads the white text colour from the application resources once. It then
 * builds a template whose factory lays out a horizontal row with an icon label and a name label. A
 * favourite button is added to the row only when the page is a HomeDetailsPage. The button's
 * command and visibility bind to the page's BindingContext as it is when the constructor runs, so
 * that context must be set before the selector is created.
 */
using System;
using TelriTix.Mobile.Common.Models;
using TelriTix.Mobile.Forms.Views;
using Xamarin.Forms;

namespace TelriTix.Mobile.Forms.Converters
{
    public partial class ContentCategoryElementRequestDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate ContentCategoryElementRequestTemplate { get; set; }

        public ContentCategoryElementRequestDataTemplateSelector(ContentPage page)
        {
            // Read once at construction, so every cell built later shares this colour, and
            // Application.Current must already hold the resource.
            ColorOfText = (Color)Application.Current.Resources["WhiteColor"];

            ContentCategoryElementRequestTemplate = new DataTemplate(() =>
            {
                var stackLayout = new StackLayout {Orientation = StackOrientation.Horizontal};

                var elementIcon = new Label
                {
                    Margin = new Thickness(20, 10, 5, 10),
                    HorizontalOptions = LayoutOptions.Start,
                    FontSize = 20,
                    WidthRequest = 30,
                    TextColor = ColorOfText,
                    FontFamily = Device.RuntimePlatform == Device.Android ? "fa-solid-900.ttf#Font Awesome 5 Pro Regular" : 
                        Device.RuntimePlatform == Device.iOS ? "Font Awesome 5 Pro" : 
                        "fa-solid-900.ttf#Font Awesome 5 Pro Regular"
                };

                //ContentCategoryElementIcon
                elementIcon.SetBinding(Label.TextProperty, "ContentCategoryElementIcon");


                var elementName = new Label()
                {
                    Margin = 10,
                    FontSize = 15,
                    FontAttributes = FontAttributes.Bold,
                    TextColor = ColorOfText,
                    HorizontalOptions = LayoutOptions.StartAndExpand
                };

                var favouriteButton = new Button
                {
                    Text = "\uF004",
                    FontSize = 20,
                    HorizontalOptions = LayoutOptions.End,
                    BackgroundColor = Color.Transparent,
                    FontFamily = elementIcon.FontFamily
                };

                favouriteButton.SetBinding(Button.TextColorProperty, "ContentCategoryElementColor");
                // An explicit Source is needed because the cell's own binding context is the row
                // item, which has no command; the captured context will not follow a later change
                // to page.BindingContext.
                favouriteButton.SetBinding(Button.CommandProperty, new Binding { Source = page.BindingContext, Path = "FavouriteCommand" });
                favouriteButton.SetBinding(VisualElement.IsVisibleProperty, new Binding { Source = page.BindingContext, Path = "SearchMode" });
                // The command receives the tapped row's element name as its parameter.
                favouriteButton.SetBinding(Button.CommandParameterProperty, "ContentCategoryElementName");

                elementName.SetBinding(Label.TextProperty, "ContentCategoryElementName");

                stackLayout.Children.Insert(0, elementIcon);
                stackLayout.Children.Insert(1, elementName);

                // Index 2 is valid here because the two labels were inserted first.
                if(page is HomeDetailsPage)
                    stackLayout.Children.Insert(2, favouriteButton);

                return new ViewCell { View = stackLayout};
            });
        }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            var entity = item as ContentCategoryElementRequest;
            // A null item or any other type reaches this throw.
            if (entity == null)
                throw new InvalidOperationException("Items must be derived from ContentCategoryElementRequest");

            return ContentCategoryElementRequestTemplate;
        }
    }
}
