namespace Jalvorix.Utils.Core.Reflection;

public interface IGenericPropertyImpl
{
    T GetValue<T>(string name);

    void SetValue<T>(T value, string name);
}
