// Stands in for android.app.job (JobScheduler, JobInfo, JobService, JobParameters): jobs are accepted; nothing here runs them.
using Android.Content;
using Android.OS;

namespace Android.App.Job
{
    public class JobInfo : Java.Lang.Object
    {
        public class Builder : Java.Lang.Object
        {
            /// <summary>
            /// Every argument and setting is dropped: the built JobInfo has no id, service, latency
            /// or extras, unlike Android's.
            /// </summary>
            public Builder(int jobId, ComponentName jobService) { }

            public Builder SetPersisted(bool isPersisted) { return this; }
            public Builder SetMinimumLatency(long minLatencyMillis) { return this; }
            public Builder SetExtras(PersistableBundle extras) { return this; }

            public JobInfo Build() => new JobInfo();
        }
    }

    public class JobParameters : Java.Lang.Object
    {
        public int JobId { get; }
        public PersistableBundle Extras { get; }
    }

    public class JobScheduler : Java.Lang.Object
    {
        public const int ResultSuccess = 1;

        public int Schedule(JobInfo job) => ResultSuccess;

        public void CancelAll() { }
    }

    public abstract class JobService : Service
    {
        public abstract bool OnStartJob(JobParameters @params);
        public abstract bool OnStopJob(JobParameters @params);

        public void JobFinished(JobParameters @params, bool wantsReschedule) { }
    }
}
