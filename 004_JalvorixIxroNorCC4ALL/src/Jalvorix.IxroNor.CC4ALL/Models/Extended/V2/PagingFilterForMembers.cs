/*
 * Adds a target Guid and an OnlyMembered switch to skill-aware paging.
 */
using System;

namespace Jalvorix.IxroNor.CC4All.Models.Extended.V2
{
    public sealed class PagingFilterForMembers : PagingFilterWithSkills
    {
        public Guid Id { get; set; }

        public bool OnlyMembered { get; set; }
    }
}
