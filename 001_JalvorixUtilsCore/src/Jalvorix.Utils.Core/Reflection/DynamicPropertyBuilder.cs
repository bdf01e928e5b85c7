/*
 * Creates at runtime a class that implements an interface by routing every property get and set to
 * an IGenericPropertyImpl. The interface's properties, including those from interfaces it extends,
 * are collected, and for each one IL accessors are emitted. These call the generic
 * GetValue<T>(name) or SetValue<T>(value, name) on the _impl field that the generated constructor
 * fills. Each Build defines a new type in one shared dynamic module and instantiates it with the
 * given impl.
 */
using System.Reflection;
using System.Reflection.Emit;

namespace Jalvorix.Utils.Core.Reflection;

public static class DynamicPropertyBuilder
{
    /// <summary>
    /// Virtual is required for these methods to implement the interface's accessors, which are
    /// matched by name and signature.
    /// </summary>
    const MethodAttributes PropAttrs
        = MethodAttributes.Public | MethodAttributes.HideBySig
        | MethodAttributes.SpecialName | MethodAttributes.Virtual;

    /// <summary>
    /// One run-only module shared by every Build call for the life of the process; types defined in
    /// it are never saved.
    /// </summary>
    private static readonly ModuleBuilder Modb;

    static DynamicPropertyBuilder()
    {
        var name = new AssemblyName("DYN_ASSEMBLY");
        var assmb = AssemblyBuilder.DefineDynamicAssembly(name, AssemblyBuilderAccess.Run);
        Modb = assmb.DefineDynamicModule("DYNAMIC_MOD.dll");
    }

    public static object Build(Type targetInterface, IGenericPropertyImpl impl)
    {
        // A GUID suffix makes every call define a fresh type, so repeated builds for the same
        // interface never collide and nothing is reused.
        var tb = Modb.DefineType(targetInterface.FullName + "_" + Guid.NewGuid(), TypeAttributes.Public, null, new []{targetInterface});
        var implField = EmitField(tb);
        EmitConstructor(tb, implField);

        // Interface GetProperties omits members of base interfaces, hence the walk over inherited
        // interfaces.
        var props = GetTypeElements(targetInterface, (t, f) => t.GetProperties(f), BindingFlags.Instance | BindingFlags.Public);

        foreach (var prop in props)
        {
            var property = tb.DefineProperty(prop.Name, PropertyAttributes.HasDefault, typeof(string), null);

            if (prop.CanRead)
            {
                // impl is used here only to look up methods on its runtime type; at call time the
                // instance stored in _impl is used.
                EmitGetter(tb, property, impl, prop, implField);
            }

            if (prop.CanWrite)
            {
                EmitSetter(tb, property, impl, prop, implField);
            }
        }

        var t = tb.CreateTypeInfo();

        // Calls the generated one-argument constructor, which stores impl in _impl.
        return Activator.CreateInstance(t, impl);
    }


    public static T? Build<T>(IGenericPropertyImpl impl) where T : class
    {
        return Build(typeof(T), impl) as T;
    }

    private static ICollection<T> GetTypeElements<T>(Type type, Func<Type, BindingFlags, T[]> getter, BindingFlags flags)
    {
        var members = new HashSet<T>();
        GetMembersRecursively(type, flags, getter, members);
        return members;
    }

    /// <summary>
    /// GetInterfaces already lists every inherited interface, so the recursion revisits some; the
    /// HashSet absorbs the duplicates.
    /// </summary>
    private static void GetMembersRecursively<T>(Type type, BindingFlags flags, Func<Type, BindingFlags, T[]> getter, HashSet<T> members)
    {
        var foundMembers = getter(type, flags);
        members.UnionWith(foundMembers);
        var interfaces = type.GetInterfaces();
        foreach (var i in interfaces)
        {
            GetMembersRecursively(i, flags, getter, members);
        }
    }

    private static FieldInfo EmitField(TypeBuilder tb)
    {
        return tb.DefineField("_impl", typeof(IGenericPropertyImpl), FieldAttributes.Private);
    }

    /// <summary>
    /// The emitted body equals "base(); _impl = arg;", calling object's constructor before storing
    /// the argument.
    /// </summary>
    private static void EmitConstructor(TypeBuilder tb, FieldInfo implField)
    {
        var args = new[] { typeof(IGenericPropertyImpl) };
        var ctor = tb.DefineConstructor(MethodAttributes.Public,
            CallingConventions.Standard, args);

        var il = ctor.GetILGenerator();

        // Load `this`
        il.Emit(OpCodes.Ldarg_0);

        // Call Object constructor
        var objCtor = typeof(object).GetConstructor(Type.EmptyTypes);
        il.Emit(OpCodes.Call, objCtor);
        // Load `this`
        il.Emit(OpCodes.Ldarg_0);
        // Load ctor arg 1
        il.Emit(OpCodes.Ldarg_1);
        // Set field value
        il.Emit(OpCodes.Stfld, implField);

        il.Emit(OpCodes.Ret);
    }

    private static void EmitGetter(TypeBuilder tb, PropertyBuilder pb, IGenericPropertyImpl impl, PropertyInfo prop, FieldInfo implField)
    {
        var pgetter = 
            tb.DefineMethod("get_" + prop.Name, PropAttrs, prop.PropertyType, Type.EmptyTypes);

        // Closes GetValue<T> over the property type on impl's concrete class, so the getter
        // amounts to "return _impl.GetValue<T>(\"Name\")".
        var getValueMethod = impl.GetType().GetMethod(nameof(IGenericPropertyImpl.GetValue))?.MakeGenericMethod(prop.PropertyType)!;

        var ilGet = pgetter.GetILGenerator();
        // `_impl` field stores implementation of interface
        // `GetValue` method on it, with below args, calls actual implementation
        ilGet.Emit(OpCodes.Ldarg_0);
        ilGet.Emit(OpCodes.Ldfld, implField);
        ilGet.Emit(OpCodes.Ldstr, prop.Name);
        ilGet.Emit(OpCodes.Callvirt, getValueMethod!);

        ilGet.Emit(OpCodes.Ret);
        pb.SetGetMethod(pgetter);
    }

    private static void EmitSetter(TypeBuilder tb, PropertyBuilder pb, IGenericPropertyImpl impl, PropertyInfo prop, FieldInfo implField)
    {
        var psetter =
            tb.DefineMethod("set_" + prop.Name, PropAttrs, null, new[] { prop.PropertyType });

        var setValueMethod = impl.GetType().GetMethod(nameof(IGenericPropertyImpl.SetValue))!.MakeGenericMethod(prop.PropertyType);

        var ilSet = psetter.GetILGenerator();
        ilSet.Emit(OpCodes.Ldarg_0);
        ilSet.Emit(OpCodes.Ldfld, implField);
        // The value is pushed before the name, so the call is SetValue<T>(value, "Name"); Call
        // binds directly to the concrete class's method found at build time.
        ilSet.Emit(OpCodes.Ldarg_1);
        ilSet.Emit(OpCodes.Ldstr, prop.Name);
        ilSet.Emit(OpCodes.Call, setValueMethod);

        ilSet.Emit(OpCodes.Ret);
        pb.SetSetMethod(psetter);
    }
}
