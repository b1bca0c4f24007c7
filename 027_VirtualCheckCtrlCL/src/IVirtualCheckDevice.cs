/*
 * Contract for a pluggable check-capture device: three capture methods that return int results,
 * read-only captured values such as routing and account numbers, and a write-only logging switch.
 */
namespace VirtualCheckCtrlCL
{
    public interface IVirtualCheckDevice
    {
        int BeforeCaptureData(string args);
        int CaptureData(string args);
        int AfterCaptureData(ref string args);
        string DeviceID { get; }
        string DeviceName { get; }
        string Data { get; }
        string RoutingNumber { get; }
        string AccountNumber { get; }
        string Message { get; }
        string LogData { get; }
        bool EnableLogging { set; }
    }
}
