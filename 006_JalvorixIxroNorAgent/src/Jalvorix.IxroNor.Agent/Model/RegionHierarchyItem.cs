/*
 * Copies a Region's fields, including an explicit Id, and adds HierarchyRootRegionId, the root
 * region each item is paired with.
 */
using System;

namespace Jalvorix.IxroNor.Agent.Model;

public class RegionHierarchyItem
{
	public long HierarchyRootRegionId { get; set; }
	public long Id { get; set; }
	public string Name { get; set; }
	public int? RegionCode { get; set; }
	public long? fkParent { get; set; }
	public DateTime? Modified { get; set; }
	public long? fkResourcesHierarchy { get; set; }
	public bool IsDeleted { get; set; }
}
