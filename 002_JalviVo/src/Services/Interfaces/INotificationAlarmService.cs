/*
 * Schedules and cancels alarm notifications keyed by an integer id; each operation reports success
 * as a bool.
 */
using System;
using System.Threading.Tasks;

namespace JalviVo.Services.Interfaces
{
    public interface INotificationAlarmService
    {
        Task<bool> SetAlarmAsync(int id, TimeSpan alarmTime, string title, string body);
        bool CancelAlarm(int id);
        bool CancelAllAlarms();
    }
}
