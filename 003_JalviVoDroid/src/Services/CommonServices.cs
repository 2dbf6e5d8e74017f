/*
 * Closes the app by killing its own process, so no further lifecycle callbacks run.
 */
using Android.OS;
using JalviVo.Services.Interfaces;

namespace JalviVo.Droid.Services
{
    class CommonServices : ICommonServices
    {
        #region Public Methods 

        public void CloseApp()
        {
            Process.KillProcess(Process.MyPid());
        }
        #endregion
    }
}
