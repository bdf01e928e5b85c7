namespace Jalvorix.IxroNor.MultiVideoStream.Dvr.Devices;

public interface IDvrDeviceFactory
{
    IDvrDevice? CreateDevice(DvrVideoStreamSetting settings);
}
