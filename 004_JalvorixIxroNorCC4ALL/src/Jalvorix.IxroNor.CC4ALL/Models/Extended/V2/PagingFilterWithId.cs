/*
 * Adds an Id plus optional integer Type and MessagingChannelType to paging settings.
 */
using System;

namespace Jalvorix.IxroNor.CC4All.Models.Extended.V2
{
    public sealed class PagingFilterWithId : PagingFilter
    {
        public Guid Id { get; set; }

        public int? Type { get; set; }

        public int? MessagingChannelType { get; set; }
    }
}
