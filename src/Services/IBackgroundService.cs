/*
 * Contract for four asynchronous background operations, among them a heartbeat and setting a
 * repeating alarm.
 */
namespace EvriRex.Services
{
    // Interface: IBackgroundService
    public interface IBackgroundService
    {
        Task ExecuteTask();
        Task SendErganiRegistry();
        Task SetRepeatAlarm();
        Task Heartbeat();
    }
}
