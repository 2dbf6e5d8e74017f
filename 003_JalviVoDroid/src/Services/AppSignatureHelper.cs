using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Android.Content;
using Android.Content.PM;

namespace JalviVo.Droid.Services
{
    /// <summary>
    /// Computes the app hash that an SMS must end with for the SMS Retriever to hand it to this
    /// app: the first 11 base64 characters of SHA-256("package signature").
    /// </summary>
    public class AppSignatureHelper
    {
        private const int HashedBytesCount = 9;
        private const int Base64CharsCount = 11;

        private readonly Context _context;

        public AppSignatureHelper(Context context)
        {
            _context = context;
        }

        public List<string> GetAppSignatures()
        {
            var packageName = _context.PackageName;
            var signatures = _context.PackageManager.GetPackageInfo(packageName, PackageInfoFlags.Signatures).Signatures;

            return signatures.Select(signature => Hash(packageName, signature.ToCharsString())).ToList();
        }

        private static string Hash(string packageName, string signature)
        {
            using (var sha256 = SHA256.Create())
            {
                var digest = sha256.ComputeHash(Encoding.UTF8.GetBytes(packageName + " " + signature));
                return Convert.ToBase64String(digest, 0, HashedBytesCount).Substring(0, Base64CharsCount);
            }
        }
    }
}
