using System;

namespace JalviVo.Services
{
    /// <summary>
    /// The share of a sync that is done, from 0 to 100.
    /// </summary>
    public class PercentChangedEventArgs : EventArgs
    {
        public PercentChangedEventArgs(int completedPercent)
        {
            CompletedPercent = completedPercent;
        }

        public int CompletedPercent { get; }
    }
}
