/*
 * Holds the paging, sorting and filtering settings that the other filter classes here inherit.
 */
using System;

namespace Jalvorix.IxroNor.CC4All.Models.Extended.V2
{
    public class PagingFilter
    {
        public int PageSize { get; set; }

        public int PageNumber { get; set; }

        public int From
        {
            // Computed on each read: PageSize 20 with PageNumber 3 gives From 60, and PageNumber 0
            // gives 0.
            get { return PageSize * PageNumber; }
        }

        public string SortBy { get; set; }

        public string Filter { get; set; }

        public SortDirection SortDirection { get; set; }

        public Guid? CollectionId { get; set; }

        public string[] ExcludingIds { get; set; }
    }
}
