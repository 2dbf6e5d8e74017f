/*
 * Xamarin.Forms page code-behind whose constructor only loads the page's XAML-defined layout.
 */
using System.CodeDom.Compiler;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalviVo.Views
{
	public partial class EditMigraineAttackPage : ContentPage
	{
		public EditMigraineAttackPage ()
		{
			InitializeComponent ();
		}
	}
}
