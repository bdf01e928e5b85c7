namespace Jalvorix.IxroNor.Agent.Settings;

public class AmplitudeSettings
{
    public string Url { get; set; } = string.Empty;

    public string ApiKey { get; set; } = string.Empty;

    public int BatchSize { get; set; }

    public int UploadingIntervalSecs { get; set; }
}
