/*
 * Adds display helpers: published values take precedence over creation values for time and user
 * name, and ShouldBeHighlighted holds unserialized state.
 */
using System;
using System.Data.Objects.DataClasses;

namespace ralvaTra.Patient.Data
{
    public partial class ReportResultView
    {
        public DateTime TimeStamp { get { return this.PublishedDate.HasValue ? this.PublishedDate.Value : this.CreationDate; } }
        /// <summary>
        /// An empty PublishedByName counts as missing.
        /// </summary>
        public string UserName { get { return this.PublishedByName != null && this.PublishedByName != string.Empty ? this.PublishedByName : this.CreatedByName; } }
        public bool IsPublished { get { return this.PublishedDate.HasValue; } }
        public bool ShouldBeHighlighted { get; set; }
    }
}
