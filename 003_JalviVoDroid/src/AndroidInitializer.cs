/*
 * Registers the Android implementation of each shared service interface with the Prism container.
 * Every binding is a singleton, so each interface resolved from shared code yields one Android
 * object that lives as long as the container. An interface not bound here cannot be resolved to an
 * Android implementation from this registration.
 */
using Android.Content;
using JalviVo.Droid.Services;
using JalviVo.Services;
using Prism;
using Prism.Ioc;

namespace JalviVo.Droid
{
    public class AndroidInitializer : IPlatformInitializer
    {

        #region Public Methods

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // The interfaces are fully qualified so that the JalviVo.Services interfaces namespace
            // does not need its own using directive.
            containerRegistry.RegisterSingleton<JalviVo.Services.Interfaces.IAppPathService, AndroidPathService>();
            containerRegistry.RegisterSingleton<JalviVo.Services.Interfaces.IShare, ShareService>();
            containerRegistry.RegisterSingleton<JalviVo.Services.Interfaces.ICommonServices, CommonServices>();
            containerRegistry.RegisterSingleton<JalviVo.Services.Interfaces.IToolbarItemBadgeService, ToolbarItemBadgeService>();
            containerRegistry.RegisterSingleton<JalviVo.Services.Interfaces.INotificationAlarmService, NotificationAlarmService>();
            containerRegistry.RegisterSingleton<JalviVo.Services.Interfaces.ISmsRetriever, ListenToSmsRetriever>();
        }
        #endregion
    }
}
