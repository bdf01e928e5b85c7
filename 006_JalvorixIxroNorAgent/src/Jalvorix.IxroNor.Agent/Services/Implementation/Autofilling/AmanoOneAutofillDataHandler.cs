/*
 * Turns an AmanoOneMappingData object into a name-to-value dictionary for autofilling by passing
 * it to ReflectionHelper with the prefix "AmanoOne."; input of any other type raises an exception
 * that names the type it received.
 */
using Jalvorix.IxroNor.Shared.Contracts.Autofilling;

namespace Jalvorix.IxroNor.Agent.Services.Implementation.Autofilling
{
    public class AmanoOneAutofillDataHandler : IAutofillDataHandler
    {
        public const string Name = "AmanoOne";
        /// <summary>
        /// Type returns the same constant that the registry uses as this handler's lookup key.
        /// </summary>
        public string Type => Name;

        public Dictionary<string, object> GetValues(object data)
        {
            var dataValues = new Dictionary<string, object>();

            if (data is AmanoOneMappingData)
            {
                ReflectionHelper.FillPlainSimplePropertyValues(dataValues, data, Type + ".");
            }
            else
            {
                throw new Exception($"The mapping handler {nameof(AmanoOneAutofillDataHandler)} requires {nameof(AmanoOneMappingData)} data but got {data.GetType().Name}.");
            }

            return dataValues;
        }
    }
}
