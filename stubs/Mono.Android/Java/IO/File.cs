// Stands in for java.io.File: a path on the stand-in device's disk.
namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string path) { Path = path; }

        public string Path { get; }
        public override string ToString() => Path;
    }
}
