using System;
using Realms;

namespace JalviVo.Models
{
    /// <summary>
    /// A daily reminder of the user's. It is kept on this device only and is not synced.
    /// </summary>
    public class Reminder : RealmObject
    {
        public Reminder()
        {
            Id = Guid.NewGuid().ToString();
        }

        [PrimaryKey]
        public string Id { get; set; }

        public bool IsDeleted { get; set; }

        public string UserId { get; set; }

        public string ReminderTypeId { get; set; }

        public ReminderType ReminderType { get; set; }

        /// <summary>
        /// The time of day in ticks, because Realm cannot store a TimeSpan.
        /// </summary>
        public long TimeTicks { get; set; }

        /// <summary>
        /// Has no setter, so Realm does not store it.
        /// </summary>
        public TimeSpan Time => TimeSpan.FromTicks(TimeTicks);

        public string Comments { get; set; }

        /// <summary>
        /// The id of this reminder's alarm; one alarm per id on the device.
        /// </summary>
        public int RequestId { get; set; }
    }
}
