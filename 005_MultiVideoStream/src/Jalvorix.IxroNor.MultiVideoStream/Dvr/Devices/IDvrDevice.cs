namespace Jalvorix.IxroNor.MultiVideoStream.Dvr.Devices;

public interface IDvrDevice
{
    bool IsLoggedIn { get; }

    bool IsPlaying { get; }

    bool Init();

    bool Login();

    bool Play(nint windowHandle);

    bool Stop();

    bool Logout();

    bool Cleanup();
}
