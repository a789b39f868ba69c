/*
 * Supplies one header-row template for ContentCategoryRequest items and returns it for every item.
 * Each cell is a horizontal row with a narrow coloured bar followed by the bold category name.
 * Both views take their values from the row item's bindings.
 */
using System;
using TelriTix.Mobile.Common.Models;
using Xamarin.Forms;

namespace TelriTix.Mobile.Forms.Converters
{
    public class ContentCategoryRequestDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate ContentCategoryRequestTemplate { get; set; }

        public ContentCategoryRequestDataTemplateSelector()
        {
            ContentCategoryRequestTemplate = new DataTemplate(() =>
            {
                //creating a content category header cell
                var stackLayout = new StackLayout {Orientation = StackOrientation.Horizontal};
                // Only a width is set, so the bar's height follows the row and its colour comes
                // from the binding below.
                var categoryHeaderBackgroundColour = new BoxView {WidthRequest = 8};
                var categoryHeaderName = new Label { Margin = 20, FontAttributes = FontAttributes.Bold, FontSize = 15};

                //Insert elements in the Layout
                stackLayout.Children.Insert(0, categoryHeaderBackgroundColour);
                stackLayout.Children.Insert(1, categoryHeaderName);

                //mapping fields from the model to the created layout
                categoryHeaderName.SetBinding(Label.TextProperty, "ContentCategoryName");
                // The bound value is applied to BoxView.ColorProperty, so it must be a Color or
                // convertible to one.
                categoryHeaderBackgroundColour.SetBinding(BoxView.ColorProperty, "ContentCategoryHeaderBackgroundColour");

                return new ViewCell {View = stackLayout};
            });
        }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            var entity = item as ContentCategoryRequest;
            // A null item or any other type reaches this throw.
            if (entity == null)
                throw new InvalidOperationException("Items must be derived from ContentCategoryRequest");

            return ContentCategoryRequestTemplate;
        }
    }
}
