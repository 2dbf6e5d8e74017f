// Stands in for android.app.job (JobScheduler, JobInfo, JobService, JobParameters): jobs are kept and run when the host says so.
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;

namespace Android.App.Job
{
    public class JobInfo : Java.Lang.Object
    {
        public int Id { get; private set; }
        public ComponentName Service { get; private set; }
        public bool IsPersisted { get; private set; }
        public long MinLatencyMillis { get; private set; }
        public PersistableBundle Extras { get; private set; } = new PersistableBundle();
        public long ScheduledAtMillis { get; internal set; }

        public override string ToString() => $"JobInfo {{ id={Id} service={Service?.ClassName} latency={MinLatencyMillis}ms extras={Extras} }}";

        public class Builder : Java.Lang.Object
        {
            readonly JobInfo _info = new JobInfo();

            public Builder(int jobId, ComponentName jobService) { _info.Id = jobId; _info.Service = jobService; }

            public Builder SetPersisted(bool isPersisted) { _info.IsPersisted = isPersisted; return this; }
            public Builder SetMinimumLatency(long minLatencyMillis) { _info.MinLatencyMillis = minLatencyMillis; return this; }
            public Builder SetExtras(PersistableBundle extras) { _info.Extras = new PersistableBundle(extras); return this; }

            public JobInfo Build() => new JobInfo
            {
                Id = _info.Id, Service = _info.Service, IsPersisted = _info.IsPersisted,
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

        readonly List<JobInfo> _jobs = new List<JobInfo>();

        public IList<JobInfo> AllPendingJobs { get { lock (_jobs) return _jobs.ToList(); } }

        // JobFinished calls: (job id, wants reschedule).
        public List<(int JobId, bool WantsReschedule)> Finished { get; } = new List<(int, bool)>();

        public int Schedule(JobInfo job)
        {
            job.ScheduledAtMillis = AndroidHost.Clock();
            lock (_jobs) { _jobs.RemoveAll(j => j.Id == job.Id); _jobs.Add(job); }
            return ResultSuccess;
        }

        public void Cancel(int jobId) { lock (_jobs) _jobs.RemoveAll(j => j.Id == jobId); }
        public void CancelAll() { lock (_jobs) _jobs.Clear(); }

        // The system runs the job: it leaves the pending list and its service's OnStartJob runs.
        public bool Run(int jobId)
        {
            JobInfo job;
            lock (_jobs) { job = _jobs.FirstOrDefault(j => j.Id == jobId); if (job != null) _jobs.Remove(job); }
            if (job == null) return false;
            AndroidHost.RunService<JobService>(job.Service.Type, service => service.OnStartJob(new JobParameters(job.Id, new PersistableBundle(job.Extras))));
            return true;
        }

        // Runs every job whose minimum latency has passed by the host clock.
        public int RunDue()
        {
            var due = AllPendingJobs.Where(j => j.ScheduledAtMillis + j.MinLatencyMillis <= AndroidHost.Clock()).ToList();
            foreach (var j in due) Run(j.Id);
            return due.Count;
        }
    }

    public abstract class JobService : Service
    {
        public abstract bool OnStartJob(JobParameters @params);
        public abstract bool OnStopJob(JobParameters @params);

        public void JobFinished(JobParameters @params, bool wantsReschedule)
        {
            lock (AndroidHost.JobScheduler.Finished) AndroidHost.JobScheduler.Finished.Add((@params.JobId, wantsReschedule));
        }
    }
}
