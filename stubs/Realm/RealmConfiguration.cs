// Stands in for Realm's configurations: they name the database file, which lives in the device's data folder.
using System.IO;
using StandIns.Shared;

namespace Realms
{
    public abstract class RealmConfigurationBase
    {
        private readonly string _optionalPath;

        protected RealmConfigurationBase(string optionalPath)
        {
            _optionalPath = optionalPath;
        }

        /// <summary>
        /// Absolute paths are kept; a file name or relative path (or none: "default.realm") is
        /// placed in the device's data folder as it is when asked.
        /// </summary>
        public string DatabasePath => Path.GetFullPath(Path.Combine(DeviceFolder.Path, _optionalPath ?? "default.realm"));
    }

    public class RealmConfiguration : RealmConfigurationBase
    {
        public RealmConfiguration(string optionalPath = null) : base(optionalPath)
        {
        }
    }
}
