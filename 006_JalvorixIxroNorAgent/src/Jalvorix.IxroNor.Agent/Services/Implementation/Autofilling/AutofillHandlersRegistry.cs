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
            return _handlers.TryGetValue(name, out var handler) ? handler : null;
        }

        private void Initialize()
        {
            _handlers.Add("Noodoe", new NoodoeAutofillDataHandler());
            _handlers.Add("FlashParcs", new FlashParcsAutofillDataHandler());
            _handlers.Add("IPParking", new IPParkingAutofillDataHandler());
            _handlers.Add("Tiba", new TibaAutofillDataHandler());
            _handlers.Add("ParkChirp", new ParkchirpAutofillDataHandler());
            _handlers.Add("Inex", new InexAutofillDataHandler());
            _handlers.Add("ParkingBase", new ParkingBaseAutofillDataHandler());
            _handlers.Add(AmanoOneAutofillDataHandler.Name, new AmanoOneAutofillDataHandler());
        }
    }
}
