// Stands in for android.app.job (JobScheduler, JobInfo, JobService, JobParameters): jobs are accepted; nothing here runs them.
using Android.Content;
using Android.OS;

namespace Android.App.Job
{
    public class JobInfo : Java.Lang.Object
    {
        public int Id { get; private set; }
        public ComponentName Service { get; private set; }
        public long MinLatencyMillis { get; private set; }
        public PersistableBundle Extras { get; private set; } = new PersistableBundle();

        public override string ToString() => $"JobInfo {{ id={Id} service={Service?.ClassName} latency={MinLatencyMillis}ms extras={Extras} }}";

        public class Builder : Java.Lang.Object
        {
            readonly JobInfo _info = new JobInfo();

            public Builder(int jobId, ComponentName jobService) { _info.Id = jobId; _info.Service = jobService; }

            public Builder SetPersisted(bool isPersisted) { return this; }
            public Builder SetMinimumLatency(long minLatencyMillis) { _info.MinLatencyMillis = minLatencyMillis; return this; }
            public Builder SetExtras(PersistableBundle extras) { _info.Extras = new PersistableBundle(extras); return this; }

            public JobInfo Build() => new JobInfo
            {
                Id = _info.Id, Service = _info.Service,
                MinLatencyMillis = _info.MinLatencyMillis, Extras = new PersistableBundle(_info.Extras),
            };
        }
    }

    public class JobParameters : Java.Lang.Object
    {
        internal JobParameters(int jobId, PersistableBundle extras) { JobId = jobId; Extras = extras; }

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
