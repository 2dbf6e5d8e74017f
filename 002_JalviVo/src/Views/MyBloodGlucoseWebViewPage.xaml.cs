/*
 * Page that prints the content of its web view, declared in XAML, when its print button is
 * clicked.
 */
using JalviVo.Controls;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalviVo.Views {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyBloodGlucoseWebViewPage : ContentPage {
        public MyBloodGlucoseWebViewPage() {
            // Creates the named XAML elements, so noteBookWebView is set before any click can
            // reach the handler.
            InitializeComponent();
        }
        void PrintButton_Clicked(object sender, EventArgs e) {
            noteBookWebView.Print();
        }
    }
}
