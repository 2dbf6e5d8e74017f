/*
 * Uses reflection on Xamarin.Forms internals to fetch the Binding set on a bindable property and
 * that binding's private expression object.
 */
namespace JalviVo.Helpers
{
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using Xamarin.Forms;

    public static class BindingObjectExtensions
    {
        public static Binding GetBinding(this BindableObject self, BindableProperty property)
        {
            object context = typeof(BindableObject)
                .GetTypeInfo()
                .GetDeclaredMethod("GetContext")
                ?.Invoke(self, new[] { property });

            return context?.GetType().GetTypeInfo().GetDeclaredField("Binding")?.GetValue(context) as Binding;
        }

        public static object GetBindingExpression(this Binding self)
        {
            // GetDeclaredField looks only at the runtime type itself, not its bases, so for a
            // Binding subclass this returns null.
            return self?.GetType().GetTypeInfo().GetDeclaredField("_expression")?.GetValue(self);
        }
    }
}
