// Stands in for Prism's device service (Prism.Forms, namespace Prism.Services), which no registry serves.
using System;
using Prism.AppModel;
using Xamarin.Forms;

namespace Prism.Services
{
    public interface IDeviceService
    {
        RuntimePlatform RuntimePlatform { get; }

        void BeginInvokeOnMainThread(Action action);

        void StartTimer(TimeSpan interval, Func<bool> callback);
    }

    /// <summary>Hands each call on to Xamarin.Forms' Device (and so to the platform).</summary>
    public class DeviceService : IDeviceService
    {
        public RuntimePlatform RuntimePlatform =>
            Enum.TryParse(Device.RuntimePlatform, true, out RuntimePlatform platform) ? platform : RuntimePlatform.Unknown;

        public void BeginInvokeOnMainThread(Action action)
        {
            Device.BeginInvokeOnMainThread(action);
        }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Device.StartTimer(interval, callback);
        }
    }
}
