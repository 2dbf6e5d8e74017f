/*
 * Builds the blood glucose overview page in code: shared styles, five row templates behind one
 * template selector, four tiles that navigate, the five-item list and a hint label shown only when
 * more records exist. The tiles and the hint use commands made by Prism's NavigateTo extension,
 * which is fed the tap gesture's parent chain and name scope by hand.
 */
using System.Windows.Input;
using JalviVo.Converters;
using JalviVo.DataTemplateSelectors;
using Prism.Navigation.Xaml;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Xaml.Internals;

namespace JalviVo.Views
{
    public partial class BloodGlucoseOverviewPage : ContentPage
    {
        /// <summary>
        /// Builds the page in code; the name scope is reused if one exists so names registered here
        /// resolve. The four menu tiles share row 0 columns 0-3, the list fills the star row below.
        /// </summary>
        private void InitializeComponent()
        {
            INameScope nameScope = NameScope.GetNameScope(this) ?? new NameScope();
            NameScope.SetNameScope(this, nameScope);

            var resources = new ResourceDictionary();
            Resources = resources;

            var buttonStyle = new Style(typeof(Button))
            {
                Setters =
                {
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = Application.Current.Resources["primaryColorResource"] },
                    new Setter { Property = Button.TextColorProperty, Value = Application.Current.Resources["textColorResource"] },
                    new Setter { Property = Button.CornerRadiusProperty, Value = 10 },
                },
            };
            resources.Add(buttonStyle);

            var hbA1cTemplateLoader = new HbA1cTemplateLoader { root = this };
            var hbA1cTemplate = new DataTemplate(hbA1cTemplateLoader.LoadDataTemplate);
            hbA1cTemplateLoader.parentValues = new object[] { hbA1cTemplate, resources, this };
            resources.Add("hbA1cTemplate", hbA1cTemplate);

            var noneTemplateLoader = new NoneTemplateLoader { root = this };
            var noneTemplate = new DataTemplate(noneTemplateLoader.LoadDataTemplate);
            noneTemplateLoader.parentValues = new object[] { noneTemplate, resources, this };
            resources.Add("noneTemplate", noneTemplate);

            var normalTemplateLoader = new NormalTemplateLoader { root = this };
            var normalTemplate = new DataTemplate(normalTemplateLoader.LoadDataTemplate);
            normalTemplateLoader.parentValues = new object[] { normalTemplate, resources, this };
            resources.Add("normalTemplate", normalTemplate);

            var highTemplateLoader = new HighTemplateLoader { root = this };
            var highTemplate = new DataTemplate(highTemplateLoader.LoadDataTemplate);
            highTemplateLoader.parentValues = new object[] { highTemplate, resources, this };
            resources.Add("highTemplate", highTemplate);

            var lowTemplateLoader = new LowTemplateLoader { root = this };
            var lowTemplate = new DataTemplate(lowTemplateLoader.LoadDataTemplate);
            lowTemplateLoader.parentValues = new object[] { lowTemplate, resources, this };
            resources.Add("lowTemplate", lowTemplate);

            var bloodGlucoseDataTemplateSelector = new BloodGlucoseDataTemplateSelector
            {
                HbA1c = hbA1cTemplate,
                HighState = highTemplate,
                LowState = lowTemplate,
                None = noneTemplate,
                NormalState = normalTemplate,
            };
            resources.Add("bloodGlucoseDataTemplateSelectorResource", bloodGlucoseDataTemplateSelector);
            resources.Add("indexToColorConverterResource", new IndexToColorConverter());

            var frameButtonStyle = new Style(typeof(Frame))
            {
                Setters =
                {
                    new Setter { Property = View.MarginProperty, Value = new Thickness(0, 0, 0, 6) },
                    new Setter { Property = Xamarin.Forms.Layout.PaddingProperty, Value = new Thickness(3, 10) },
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = Application.Current.Resources["primaryColorResource"] },
                    new Setter { Property = Frame.CornerRadiusProperty, Value = 10f },
                    new Setter { Property = FlexLayout.BasisProperty, Value = new FlexBasis(0.24f, true) },
                    new Setter { Property = VisualElement.HeightRequestProperty, Value = 100d },
                    new Setter { Property = Frame.HasShadowProperty, Value = false },
                },
            };
            resources.Add("frameButtonStyle", frameButtonStyle);

            var menuButtonTextStyle = new Style(typeof(Label))
            {
                Setters =
                {
                    new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.Center },
                    new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Center },
                    new Setter { Property = Label.LineBreakModeProperty, Value = LineBreakMode.WordWrap },
                    new Setter { Property = Label.TextColorProperty, Value = Application.Current.Resources["textColorResource"] },
                    new Setter { Property = Label.FontSizeProperty, Value = 16d },
                },
            };
            resources.Add("menuButtonTextStyle", menuButtonTextStyle);

            var menuButtonIconStyle = new Style(typeof(Label))
            {
                Setters =
                {
                    new Setter { Property = Label.TextColorProperty, Value = Application.Current.Resources["textColorResource"] },
                    new Setter { Property = Label.FontFamilyProperty, Value = Application.Current.Resources["FontAwesome"] },
                    new Setter { Property = Label.FontSizeProperty, Value = 50d },
                    new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.Center },
                    new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Center },
                },
            };
            resources.Add("menuButtonIconStyle", menuButtonIconStyle);

            Title = "قند خون های اخیر";

            var grid = new Grid
            {
                Padding = new Thickness(10),
                ColumnSpacing = 10d,
                RowSpacing = 10d,
            };
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var addFrame = CreateMenuFrame(0, frameButtonStyle, menuButtonIconStyle, menuButtonTextStyle, "\uF067", "افزودن قند خون جدید");
            var addTapGesture = new TapGestureRecognizer();
            addTapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("NavigateToEditBloodGlucosePageCommand"));
            addFrame.GestureRecognizers.Add(addTapGesture);
            grid.Children.Add(addFrame);

            var myBloodGlucoseFrame = CreateMenuFrame(1, frameButtonStyle, menuButtonIconStyle, menuButtonTextStyle, "\uF043", "قند خون من");
            var myBloodGlucoseTapGesture = new TapGestureRecognizer();
            myBloodGlucoseTapGesture.Command = CreateNavigateToCommand("BloodGlucosePage", nameScope, myBloodGlucoseTapGesture, myBloodGlucoseFrame, grid, this);
            myBloodGlucoseFrame.GestureRecognizers.Add(myBloodGlucoseTapGesture);
            grid.Children.Add(myBloodGlucoseFrame);

            var notebookFrame = CreateMenuFrame(2, frameButtonStyle, menuButtonIconStyle, menuButtonTextStyle, "\uF31C", "دفترچه قند خون روزانه");
            var notebookTapGesture = new TapGestureRecognizer();
            notebookTapGesture.Command = CreateNavigateToCommand("MyBloodGlucoseNotebookPage", nameScope, notebookTapGesture, notebookFrame, grid, this);
            notebookFrame.GestureRecognizers.Add(notebookTapGesture);
            grid.Children.Add(notebookFrame);

            var chartsFrame = CreateMenuFrame(3, frameButtonStyle, menuButtonIconStyle, menuButtonTextStyle, "\uF64E", "نمودارهای قند خون");
            var chartsTapGesture = new TapGestureRecognizer();
            chartsTapGesture.Command = CreateNavigateToCommand("BloodGlucoseChartsPage", nameScope, chartsTapGesture, chartsFrame, grid, this);
            chartsFrame.GestureRecognizers.Add(chartsTapGesture);
            grid.Children.Add(chartsFrame);

            var listView = new SfListView
            {
                AutoFitMode = AutoFitMode.Height,
                IsScrollBarVisible = false,
                ItemTemplate = bloodGlucoseDataTemplateSelector,
                SelectionMode = Syncfusion.ListView.XForms.SelectionMode.Multiple,
            };
            nameScope.RegisterName("SfListView", listView);
            if (listView.StyleId == null)
            {
                listView.StyleId = "SfListView";
            }
            SfListView = listView;
            Grid.SetRow(listView, 1);
            Grid.SetColumnSpan(listView, 4);
            listView.SetBinding(Syncfusion.ListView.XForms.SfListView.ItemsSourceProperty, new Binding("RecentBloodGlucoses"));
            grid.Children.Add(listView);

            var moreRecordsLabel = new Label
            {
                FormattedText = new FormattedString
                {
                    Spans =
                    {
                        new Span { Text = "فهرست فوق، پنج رکورد اخیر ثبت شده را نمایش می دهد. لطفا برای مشاهده بقیه رکوردها از دکمه " },
                        new Span { Text = "قند خون من", FontAttributes = FontAttributes.Bold },
                        new Span { Text = " استفاده کنید." },
                    },
                },
            };
            Grid.SetRow(moreRecordsLabel, 2);
            Grid.SetColumnSpan(moreRecordsLabel, 4);
            moreRecordsLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsRecordCountBiggerThanFive"));
            var moreRecordsTapGesture = new TapGestureRecognizer();
            moreRecordsTapGesture.Command = CreateNavigateToCommand("BloodGlucosePage", nameScope, moreRecordsTapGesture, moreRecordsLabel, grid, this);
            moreRecordsLabel.GestureRecognizers.Add(moreRecordsTapGesture);
            grid.Children.Add(moreRecordsLabel);

            Content = grid;
        }

        /// <summary>
        /// Builds one tile from an icon glyph over a caption, both styled from resources, and
        /// places it in row 0 of the given column.
        /// </summary>
        private static Frame CreateMenuFrame(int column, Style frameStyle, Style iconStyle, Style textStyle, string icon, string text)
        {
            // Row and column are attached properties, so they take effect only once the frame
            // joins the grid.
            var frame = new Frame { Style = frameStyle };
            Grid.SetRow(frame, 0);
            Grid.SetColumn(frame, column);

            var content = new StackLayout();
            content.Children.Add(new Label { Style = iconStyle, Text = icon });
            content.Children.Add(new Label { Style = textStyle, Text = text });
            frame.Content = content;
            return frame;
        }

        /// <summary>
        /// Runs Prism's NavigateTo markup extension outside XAML; targetAndParents must start with
        /// the gesture recognizer, then its parents up to the page, as the extension resolves
        /// navigation from that chain.
        /// </summary>
        private static ICommand CreateNavigateToCommand(string name, INameScope nameScope, params object[] targetAndParents)
        {
            var navigateTo = new NavigateToExtension { Name = name };
            // Carries the parent chain, the target property and the name scope that the extension
            // queries.
            var valueTargetProvider = new SimpleValueTargetProvider(targetAndParents, TapGestureRecognizer.CommandProperty, nameScope);
            var serviceProvider = new XamlServiceProvider();
            // Registered under both service types because the extension may ask for either one.
            serviceProvider.Add(typeof(IProvideValueTarget), valueTargetProvider);
            serviceProvider.Add(typeof(IReferenceProvider), valueTargetProvider);
            // The generic interface gives an ICommand directly, ready to assign to the gesture's
            // Command.
            return ((IMarkupExtension<ICommand>)navigateTo).ProvideValue(serviceProvider);
        }
    }
}
