// Stands in for App Center's AppCenter class: Start only notes itself; the install id is made once and kept in the device's data folder.
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using StandIns.Shared;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        private static readonly object Gate = new object();

        public static void Start(string appSecret, params Type[] services)
        {
            Console.WriteLine($"AppCenter: started with {string.Join(", ", (services ?? new Type[0]).Select(s => s.Name))} (nothing is sent)");
        }

        public static Task<Guid?> GetInstallIdAsync()
        {
            lock (Gate)
            {
                var path = Path.Combine(DeviceFolder.Path, "appcenter-install-id");
                if (File.Exists(path) && Guid.TryParse(File.ReadAllText(path).Trim(), out var stored))
                {
                    return Task.FromResult<Guid?>(stored);
                }
                var id = Guid.NewGuid();
                File.WriteAllText(path, id.ToString());
                return Task.FromResult<Guid?>(id);
            }
        }
    }
}
