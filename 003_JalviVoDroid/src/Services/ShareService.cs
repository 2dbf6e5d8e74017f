using Android.Content;
using JalviVo.Services.Interfaces;
using System;
using Android.Net;
using System.Threading.Tasks;

namespace JalviVo.Droid.Services
{
    public class ShareService : IShare
    {
        private readonly Context _context;

        public ShareService()
        {
            _context = global::Android.App.Application.Context;
        }
        public Task Show(string title, string message, string filePath)
        {
            // Example: "/x/Report.PDF" gives "pdf". With no dot, LastIndexOf returns -1, so the
            // whole lowercased path is used and falls to octet-stream.
            var extension = (filePath.Substring(filePath.LastIndexOf(".") + 1)).ToLower();

            string mimeType;

            switch (extension)
            {
                case "pdf":
                    mimeType = "application/pdf";
                    break;
                case "png":
                    mimeType = "image/png";
                    break;
                default:
                    mimeType = "application/octet-stream";
                    break;
            }

            var file = new Intent(Intent.ActionSend);
            file.SetType(mimeType);
            file.PutExtra(Intent.ExtraStream, global::Android.Net.Uri.Parse("file://" + filePath));
            file.PutExtra(Intent.ExtraText, string.Empty);
            file.PutExtra(Intent.ExtraSubject, message ?? string.Empty);

            Intent intent = Intent.CreateChooser(file, title ?? string.Empty);
            intent.SetFlags(ActivityFlags.ClearTop);
            // NewTask is required because the application context, not an activity, starts the
            // chooser.
            intent.SetFlags(ActivityFlags.NewTask);

            _context.StartActivity(intent);

            // The task completes right away and does not wait for the user's choice.
            return Task.FromResult(true);
        }
    }
}
