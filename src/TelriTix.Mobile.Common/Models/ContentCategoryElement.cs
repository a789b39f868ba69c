using System;
using System.Collections.Generic;

namespace TelriTix.Mobile.Common.Models
{
    public class ContentCategoryElement
    {
        public string       Id        { get; set; }
        public string       Name      { get; set; }
        public string       Category  { get; set; }
        /// <summary>
        /// An element is kept only when these lists hold the exact country or persona name, with
        /// matching case.
        /// </summary>
        public List<string> Countries { get; set; }
        public List<string> Personae  { get; set; }
        /// <summary>
        /// An element is shown while StartDate &lt;= today &lt; EndDate, so an EndDate at midnight
        /// today already hides it.
        /// </summary>
        public DateTime     StartDate { get; set; }
        public DateTime     EndDate   { get; set; }
        public int          Order     { get; set; }
        public bool         IsPopular { get; set; }
        public bool         IsLink    { get; set; }
        public string       LinkType  { get; set; }
        public string       Link      { get; set; }
        public string       AppLink   { get; set; }
        public string       Icon      { get; set; }
    }
}
