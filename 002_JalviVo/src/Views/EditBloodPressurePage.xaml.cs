/*
 * Xamarin.Forms page code-behind that hides its device image viewer whenever the viewer has no
 * image source.
 */
using System;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalviVo.Views
{
	public partial class EditBloodPressurePage : ContentPage
	{
		public EditBloodPressurePage()
		{
			InitializeComponent();
		}

		private void DeviceImage_OnPropertyChanged(Object sender, PropertyChangedEventArgs e)
		{
			// This is recomputed on every property change, so clearing Source hides the viewer
			// again.
			DeviceImageViewer.IsVisible = DeviceImageViewer.Source != null;
		}
	}
}
