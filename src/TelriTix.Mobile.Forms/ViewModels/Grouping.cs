/*
 * An observable collection of ContentCategoryElementRequest items that also carries a name and an
 * icon, set once by either constructor.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using TelriTix.Mobile.Common.Models;

namespace TelriTix.Mobile.Forms.ViewModels
{
    public partial class Grouping : ObservableCollection<ContentCategoryElementRequest>
    {
        public Grouping(string name, string icon)
        {
            Name = name;
            Icon = icon;
        }

        /// <summary>
        /// The base constructor copies the items from source, so later changes to source do not
        /// reach this collection.
        /// </summary>
        public Grouping(string name, string icon, IEnumerable<ContentCategoryElementRequest> source) : base(source)
        {
            Name = name;
            Icon = icon;
        }
    }
}
