// Stands in for Xamarin.Essentials FileSystem: package assets come from the Assets folder beside the running app, app folders from the device's data folder.
using System.IO;
using System.Threading.Tasks;
using StandIns.Shared;

namespace Xamarin.Essentials
{
    public static class FileSystem
    {
        public static string CacheDirectory => Directory.CreateDirectory(Path.Combine(DeviceFolder.Path, "cache")).FullName;

        public static Task<Stream> OpenAppPackageFileAsync(string filename)
        {
            var path = Path.Combine(System.AppContext.BaseDirectory, "Assets", filename);
            if (!File.Exists(path))
            {
                throw new FileNotFoundException($"The app package has no asset '{filename}'.", path);
            }
            return Task.FromResult<Stream>(File.OpenRead(path));
        }
    }
}
