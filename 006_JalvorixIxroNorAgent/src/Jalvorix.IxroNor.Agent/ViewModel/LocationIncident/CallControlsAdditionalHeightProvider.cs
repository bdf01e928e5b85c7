namespace Jalvorix.IxroNor.Agent.ViewModel.LocationIncident
{
    /// <summary>
    ///     The extra height the call controls take in the incident window.
    /// </summary>
    public static class CallControlsAdditionalHeightProvider
    {
        public static double AdditionalHeight { get; set; }
    }
}
