/*
 * Marks an entity with a settable IsDeleted flag rather than a removal method.
 */
namespace Jalvorix.IxroNor.Agent.Model;

public interface ISafeDeleteEntitySupport
{
    bool IsDeleted { get; set; }
}
