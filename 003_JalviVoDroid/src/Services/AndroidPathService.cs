/*
 * Returns the device's primary external storage directory as a path string.
 */
using Android.OS;
using JalviVo.Services.Interfaces;
using System;

namespace JalviVo.Droid.Services
{
    class AndroidPathService : IAppPathService
    {
        #region Public Methods 

        public string GetExternalStoragePath()
        {
            return Android.OS.Environment.ExternalStorageDirectory.ToString();
        }
        #endregion
    }
}
