using System;

namespace TelriTix.Mobile.Common.Models
{
    public class MasterPageItem
    {
        public string Title      { get; set; }
        /// <summary>
        /// Stores a System.Type, not an object, so callers must create any instance from it.
        /// </summary>
        public Type   TargetType { get; set; }
    }
}
