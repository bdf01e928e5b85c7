/*
 * Marks an entity with a settable IsActive flag that implementers expose.
 */
namespace Jalvorix.IxroNor.Agent.Model;

public interface IActiveEntitySupport
{
    bool IsActive { get; set; }
}
