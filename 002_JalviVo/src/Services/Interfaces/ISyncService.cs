/*
 * SyncWithServerAsync takes a SyncService.SyncConfig and returns success, while events report
 * percent progress, required items synced and full completion.
 */
using System;
using System.Threading.Tasks;

namespace JalviVo.Services.Interfaces {
  public interface ISyncService
    {
        event EventHandler<PercentChangedEventArgs> CompletedPercentChanged;
        event EventHandler RequiredItemsSynced;
        event EventHandler SyncFullyCompletedSuccessfully;

        int CompletedPercent { get; }
        void Dispose();
        Task<bool> SyncWithServerAsync(SyncService.SyncConfig config);
    }
}
