/*
 * Attribute holding a single string, DbFieldName, fixed at construction; DynamicTypeBuilder
 * attaches it to the properties it generates.
 */
namespace Jalvorix.Utils.Core.Reflection;

[AttributeUsage(AttributeTargets.Property)]
public class DynamicFieldAttribute : Attribute
{
    public string DbFieldName { get; }

    public DynamicFieldAttribute(string dbFieldName)
    {
        DbFieldName = dbFieldName;
    }
}
