/*
 * Contract for scheduling alarms, one-off or repeating. The integer request code given when an
 * alarm is set is the key for cancelling or checking it.
 */
namespace EvriRex.Services
{
    public interface IAlarmService
    {
        void SetAlarm(DateTime atTime, int requestCode);
        void CancelAlarm(int requestCode);
        Task<bool> IsSetAlarm(int requestCode);
        void SetRepeatingAlarm(DateTime firstTime, TimeSpan interval, int requestCode);
    }
}
