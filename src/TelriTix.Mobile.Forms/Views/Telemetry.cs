/*
 * Sends an analytics event for a content element, named from its category and name and tagged with
 * its id, category, link flag, location and persona.
 */
using System.Collections.Generic;
using TelriTix.Mobile.Common.Models;
using Microsoft.AppCenter.Analytics;

namespace TelriTix.Mobile.Forms.Views
{
    public static class Telemetry
    {
        public static void Track(ContentCategoryElement contentElement, string location, string persona)
        {
            // For example, category "Videos" and name "Intro" give the event name "Videos -
            // Intro".
            Analytics.TrackEvent($"{contentElement.Category} - {contentElement.Name}", new Dictionary<string, string> {
                {"id", contentElement.Id },
                {"category", contentElement.Category },
                {"isLink", contentElement.IsLink.ToString() },
                {"location", location },
                {"persona", persona }
            });
        }
    }
}
