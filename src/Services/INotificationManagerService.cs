/*
 * Contract for sending and receiving notifications, with an event subscribers can attach to;
 * notifyTime is optional and defaults to null.
 */
namespace EvriRex.Services
{
    public interface INotificationManagerService
    {
        event EventHandler NotificationReceived;
        void SendNotification(string title, string message, DateTime? notifyTime = null);
        void ReceiveNotification(string title, string message);
    }
}
