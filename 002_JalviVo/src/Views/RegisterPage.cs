/*
 * Builds the registration page from its XAML markup at runtime, then looks up each named input
 * control and keeps it in a field for the rest of the class.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Internals;

namespace JalviVo.Views
{
    public partial class RegisterPage : global::Xamarin.Forms.ContentPage
    {
        private void __InitComponentRuntime()
        {
            // Must run first: the named elements exist only after the markup is parsed into this
            // page.
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(global::JalviVo.Views.RegisterPage));
            FamilyEntry = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Entry>((global::Xamarin.Forms.Element)this, "FamilyEntry");
            UsernameEntry = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Entry>((global::Xamarin.Forms.Element)this, "UsernameEntry");
            EmailEntry = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Entry>((global::Xamarin.Forms.Element)this, "EmailEntry");
            PasswordEntry = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Entry>((global::Xamarin.Forms.Element)this, "PasswordEntry");
            ConfirmPasswordEntry = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Entry>((global::Xamarin.Forms.Element)this, "ConfirmPasswordEntry");
            // The phone field is a Syncfusion masked edit control, so its lookup is typed to that
            // class, not Entry.
            PhoneNumberEntry = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Syncfusion.XForms.MaskedEdit.SfMaskedEdit>((global::Xamarin.Forms.Element)this, "PhoneNumberEntry");
        }
    }
}
