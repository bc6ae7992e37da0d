/*
 * Response to an action: its event ID and ActionResponseStatus.
 */
namespace Com.Pelvitia.Bspf.Lib.Cordova.Plugin
{
    public interface IActionResponse
    {
        string EventId { get; }
        ActionResponseStatus Status { get; }
    }
}
