// Stands in for android.content.pm.PackageManager's package lookup: the installed app's package info
// and its signing certificate (a fixed stand-in certificate, since nothing here is signed).
using System;

namespace Android.Content.PM
{
    [Flags]
    public enum PackageInfoFlags { Signatures = 0x40 }

    public class Signature : Java.Lang.Object
    {
        readonly string _chars;
        public Signature(string chars) { _chars = chars; }
        public string ToCharsString() => _chars;
    }

    public class PackageInfo : Java.Lang.Object
    {
        public Signature[] Signatures { get; internal set; }
    }

    public class PackageManager : Java.Lang.Object
    {
        // The hex of the certificate the installed app is signed with.
        public static string SigningCertificate { get; set; } = "308201dd30820146020101300d06092a864886f70d010105050030373116301406035504030c0d416e64726f69642044656275";

        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags) =>
            new PackageInfo { Signatures = new[] { new Signature(SigningCertificate) } };
    }
}
