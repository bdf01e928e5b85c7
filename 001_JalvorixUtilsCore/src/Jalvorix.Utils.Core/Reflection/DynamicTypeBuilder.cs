/*
 * Creates at runtime subclasses of a given base type that add simple field-backed properties, each
 * tagged with DynamicFieldAttribute. Types are cached by a key built from the base type and the
 * ordered property list, so identical requests return the same Type. All types live in one dynamic
 * module created once per process.
 */
using System.Collections.Concurrent;
using System.Reflection;
using System.Reflection.Emit;

namespace Jalvorix.Utils.Core.Reflection;

public static class DynamicTypeBuilder
{
    private static readonly ModuleBuilder ModuleBuilder;
    /// <summary>
    /// Keys depend on property order, so the same properties listed in a different order produce a
    /// separate type.
    /// </summary>
    private static readonly ConcurrentDictionary<string, Type> Cache = new();

    static DynamicTypeBuilder()
    {
        // The GUID keeps this assembly's name distinct from other dynamic assemblies in the
        // process.
        var assemblyName = new AssemblyName("DynamicAssembly" + Guid.NewGuid());
        var assemblyBuilder = AssemblyBuilder.DefineDynamicAssembly(assemblyName, AssemblyBuilderAccess.Run);
        ModuleBuilder = assemblyBuilder.DefineDynamicModule("MainModule");
    }

    public static Type? CreateDerivedType(Type baseType, IEnumerable<(string FieldName, string DbFieldName, Type Type)> properties)
    {
        var props = properties.ToList();
        // For (FieldName "A", DbFieldName "col_a", int), the entry reads "col_a:A:" followed by
        // Int32's assembly-qualified name, joined by commas after the base type's name and "-".
        var key = (baseType.AssemblyQualifiedName ?? baseType.Name) + "-" + string.Join(",", props.Select(x => x.DbFieldName + ":" + x.FieldName + ":" + x.Type.AssemblyQualifiedName));

        // Under concurrent calls, ConcurrentDictionary may run this factory more than once, but
        // only one resulting type is stored and returned.
        return Cache.GetOrAdd(key, _ =>
        {
            var tb = GetTypeBuilder(baseType);
            foreach (var p in props)
            {
                // Entries with an empty DbFieldName add no property but still count toward the
                // cache key.
                if (!string.IsNullOrEmpty(p.DbFieldName))
                    CreateProperty(tb, p.DbFieldName, p.Type, p.FieldName);
            }
            return tb.CreateTypeInfo()!;
        });
    }

    private static TypeBuilder GetTypeBuilder(Type parent)
    {
        const TypeAttributes typeAttributes = TypeAttributes.Public
                                              | TypeAttributes.AutoClass
                                              | TypeAttributes.BeforeFieldInit;

        // Appending a GUID to the parent's name keeps each generated type name unique in the
        // module.
        return ModuleBuilder.DefineType(parent.Name + "-" + Guid.NewGuid(), typeAttributes, parent);
    }

    private static void CreateProperty(TypeBuilder builder, string propertyName, Type propertyType, string dbFieldName)
    {
        // Accessors are named from this field, so property col_a gets methods get__col_a and
        // set__col_a, which SetGetMethod and SetSetMethod link to it.
        var fieldBuilder = builder.DefineField("_" + propertyName, propertyType, FieldAttributes.Private);
        var propertyBuilder = builder.DefineProperty(
            propertyName, PropertyAttributes.HasDefault,
            propertyType, null);
        var ctor = typeof(DynamicFieldAttribute).GetConstructor(new[] { typeof(string) });
        if (ctor == null)
            return;
        var attrBuilder = new CustomAttributeBuilder(ctor, new object[] { dbFieldName });
        propertyBuilder.SetCustomAttribute(attrBuilder);

        var getMethodBldr = CreatePropertyGetter(builder, fieldBuilder);
        var setMethodBldr = CreatePropertySetter(builder, fieldBuilder);

        propertyBuilder.SetGetMethod(getMethodBldr);
        propertyBuilder.SetSetMethod(setMethodBldr);
    }

    private static MethodBuilder CreatePropertyGetter(TypeBuilder typeBuilder, FieldInfo fieldBuilder)
    {
        // Without Virtual these accessors are plain instance methods and do not override members
        // of the base type.
        const MethodAttributes funcComp = MethodAttributes.Public
                                          | MethodAttributes.HideBySig
                                          | MethodAttributes.SpecialName;

        var getMethodBldr = typeBuilder.DefineMethod("get_" + fieldBuilder.Name, funcComp, fieldBuilder.FieldType, Type.EmptyTypes);
        var il = getMethodBldr.GetILGenerator();

        il.Emit(OpCodes.Ldarg_0);
        il.Emit(OpCodes.Ldfld, fieldBuilder);
        il.Emit(OpCodes.Ret);
        return getMethodBldr;
    }

    private static MethodBuilder CreatePropertySetter(TypeBuilder typeBuilder, FieldInfo fieldBuilder)
    {
        const MethodAttributes funcComp = MethodAttributes.Public
                                          | MethodAttributes.HideBySig
                                          | MethodAttributes.SpecialName;

        var setMethodBldr = typeBuilder.DefineMethod("set_" + fieldBuilder.Name, funcComp, null, new []{fieldBuilder.FieldType});
        var il = setMethodBldr.GetILGenerator();

        il.Emit(OpCodes.Ldarg_0);
        il.Emit(OpCodes.Ldarg_1);
        il.Emit(OpCodes.Stfld, fieldBuilder);
        il.Emit(OpCodes.Ret);
        return setMethodBldr;
    }
}
