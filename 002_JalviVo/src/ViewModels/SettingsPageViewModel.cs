/*
 * Settings page view model: bindable, but holds no state or commands.
 */
using Prism.Mvvm;
using Prism.Services;

namespace JalviVo.ViewModels
{
    public class SettingsPageViewModel : BindableBase
    {
        public SettingsPageViewModel()
        {
        }
    }
}
