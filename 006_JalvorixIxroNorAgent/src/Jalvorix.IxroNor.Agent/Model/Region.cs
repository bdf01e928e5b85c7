/*
 * Represents one region in a tree linked by the nullable fkParent id, with a soft-delete flag and
 * a last-modified time.
 */
using System;
using System.Text.Json.Serialization;
using Jalvorix.IxroNor.Agent.Model;

namespace Jalvorix.IxroNor.Agent.Model;

public class Region : EntityBase
{
    public string Name { get; set; }
    public int? RegionCode { get; set; }
    public long? fkParent { get; set; }
    public DateTime? Modified { get; set; }
    public long? fkResourcesHierarchy { get; set; }
    public bool IsDeleted { get; set; }
}
