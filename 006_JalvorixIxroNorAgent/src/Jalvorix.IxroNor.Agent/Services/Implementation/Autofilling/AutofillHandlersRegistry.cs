/*
 * Holds a fixed set of autofill data handlers, built once in the constructor and keyed by each
 * handler's Name constant, so callers can fetch the handler for a mapping type by that string.
 */
namespace Jalvorix.IxroNor.Agent.Services.Implementation.Autofilling
{
    public class AutofillHandlersRegistry : IAutofillHandlersRegistry
    {
        private readonly Dictionary<string, IAutofillDataHandler> _handlers = new Dictionary<string, IAutofillDataHandler>();

        public AutofillHandlersRegistry()
        {
            Initialize();
        }

        public IAutofillDataHandler GetHandler(string name)
        {
            // Returns null rather than throwing when no handler is registered under the name;
            // matching is case-sensitive because the dictionary uses the default string comparer.
            return _handlers.TryGetValue(name, out var handler) ? handler : null;
        }

        private void Initialize()
        {
            // Dictionary.Add throws on a repeated key, so each registered handler's Name must be
            // distinct or construction fails.
            _handlers.Add(NoodoeAutofillDataHandler.Name, new NoodoeAutofillDataHandler());
            _handlers.Add(FlashParcsAutofillDataHandler.Name, new FlashParcsAutofillDataHandler());
            _handlers.Add(IPParkingAutofillDataHandler.Name, new IPParkingAutofillDataHandler());
            _handlers.Add(TibaAutofillDataHandler.Name, new TibaAutofillDataHandler());
            _handlers.Add(ParkchirpAutofillDataHandler.Name, new ParkchirpAutofillDataHandler());
            _handlers.Add(InexAutofillDataHandler.Name, new InexAutofillDataHandler());
            _handlers.Add(ParkingBaseAutofillDataHandler.Name, new ParkingBaseAutofillDataHandler());
            _handlers.Add(AmanoOneAutofillDataHandler.Name, new AmanoOneAutofillDataHandler());
        }
    }
}
