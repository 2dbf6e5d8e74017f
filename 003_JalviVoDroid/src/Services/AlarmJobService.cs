/*
 * Shows a notification each time a scheduled job runs, then schedules the same job id again for
 * one day after the stored trigger time. Title, body and the stored time travel in the job's
 * extras, and each run copies them forward into the next job. This forms a daily chain that lasts
 * only as long as each run re-schedules the next one. The helper class builds a JobInfo.Builder
 * aimed at any JobService type.
 */
using System;

using Android.App;
using Android.App.Job;
using Android.Content;
using Android.OS;
using Android.Support.V4.App;

namespace JalviVo.Droid.Services
{
    [Service(Name = "com.FendaZa.JalviVo.AlarmJobService"
            , Permission = "android.permission.BIND_JOB_SERVICE")]
    public class AlarmJobService : JobService
    {
        /// <summary>
        /// The bundle key shared by the read of the current trigger time and the write of the next
        /// one.
        /// </summary>
        private const string AlarmBundleKey = "alarmTimeInUTCMilis";

        #region Overridden Methods 
        public override bool OnStartJob(JobParameters jobParams)
        {
            var title = jobParams.Extras.GetString("title");
            var body = jobParams.Extras.GetString("body");

            NotificationCompat.Builder builder = new NotificationCompat.Builder(this)
                 .SetDefaults((int)NotificationDefaults.All)
                 .SetContentTitle(title)
                 .SetContentText(body)
                 .SetSmallIcon(Resource.Drawable.ic_stat_ralronex_icon);

            Notification notification = builder.Build();
            var notificationManager = GetSystemService(NotificationService) as NotificationManager;
            // The notification id is fixed at 0, so each new notification from this job replaces
            // the previous one instead of stacking.
            notificationManager.Notify(0, notification);

            //Schedule next alarm

            JobScheduler jobScheduler = (JobScheduler)GetSystemService(JobSchedulerService);

            int jobId = jobParams.JobId;

            // Reusing the running job's id makes the new schedule replace any pending job with
            // that id in JobScheduler, so the chain stays a single job.
            JobInfo.Builder jobInfo = this.CreateJobBuilderUsingJobId<AlarmJobService>(jobId);
            // A persisted job survives a device reboot.
            jobInfo.SetPersisted(true);

            // This reads the stored value as .NET ticks, even though the key name says
            // milliseconds, and the bundle below writes ticks as well.
            var nextTime = jobParams.Extras.GetLong(AlarmBundleKey);
            // Worked example: if the stored time was 07:00 UTC yesterday, adding a day gives 07:00
            // UTC today. The latency is that instant in milliseconds minus the current UTC
            // milliseconds, both counted from DateTime's year-one origin. If it is now 06:00 UTC,
            // that is 3,600,000 ms.
            var nextTimeDate = new DateTime(nextTime, DateTimeKind.Utc);
            nextTimeDate = nextTimeDate.AddDays(1);
            var newTime = nextTimeDate.Ticks / TimeSpan.TicksPerMillisecond;
            var minLatency = newTime - (DateTime.Now.ToUniversalTime().Ticks / TimeSpan.TicksPerMillisecond);
            jobInfo.SetMinimumLatency(minLatency);

            var bundle = new PersistableBundle();
            // The next run receives the advanced time, so each run moves the chain forward by
            // exactly one day.
            bundle.PutLong(AlarmBundleKey, nextTimeDate.Ticks);
            bundle.PutString("title", title);
            bundle.PutString("body", body);

            jobInfo.SetExtras(bundle);

            var job = jobInfo.Build();
            jobScheduler.Schedule(job);

            // The job is reported finished with no retry request, because all of its work has been
            // done synchronously above.
            JobFinished(jobParams, false);
            return true;
        }

        public override bool OnStopJob(JobParameters jobParams)
        {
            Console.WriteLine($"{nameof(AlarmJobService)} Stopped.");
            return false;
        }
        #endregion
    }

    public static class JobSchedulerHelpers
    {

        #region Public Methods 

        /// <summary>
        /// Turns the .NET service type into its Java class so that JobScheduler can target that
        /// service component with the given id.
        /// </summary>
        public static JobInfo.Builder CreateJobBuilderUsingJobId<T>(this Context context, int jobId)
           where T : JobService
        {
            var javaClass = Java.Lang.Class.FromType(typeof(T));
            var serviceComponent = new ComponentName(context, javaClass);
            return new JobInfo.Builder(jobId, serviceComponent);
        }

        #endregion
    }
}
