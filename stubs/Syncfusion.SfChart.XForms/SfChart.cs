// Stands in for Syncfusion's chart view (Syncfusion.SfChart.XForms): keeps series, axes, title, legend and behaviours, passing its binding context on; no drawing.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.SfChart.XForms
{
    public class SfChart : View
    {
        // A 1x1 white PNG: there is no renderer here to draw the chart into an image.
        private const string BlankPng = "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAIAAACQd1PeAAAADElEQVR42mP4//8/AAX+Av4zEpUUAAAAAElFTkSuQmCC";

        private ChartSeriesCollection _series;
        private ChartAxis _primaryAxis;
        private ChartAxis _secondaryAxis;
        private ChartTitle _title;
        private ChartLegend _legend;
        private ChartColorModel _colorModel;

        public SfChart()
        {
            Series = new ChartSeriesCollection();
            ChartBehaviors.CollectionChanged += OnPartsChanged;
        }

        public ChartSeriesCollection Series
        {
            get => _series;
            set
            {
                if (_series != null)
                {
                    _series.CollectionChanged -= OnPartsChanged;
                }
                _series = value;
                if (_series != null)
                {
                    _series.CollectionChanged += OnPartsChanged;
                    ChartContext.PassAll(this, _series);
                }
            }
        }

        public ChartAxis PrimaryAxis
        {
            get => _primaryAxis;
            set => _primaryAxis = ChartContext.Pass(this, value);
        }

        public ChartAxis SecondaryAxis
        {
            get => _secondaryAxis;
            set => _secondaryAxis = ChartContext.Pass(this, value);
        }

        public ChartTitle Title
        {
            get => _title;
            set => _title = ChartContext.Pass(this, value);
        }

        public ChartLegend Legend
        {
            get => _legend;
            set => _legend = ChartContext.Pass(this, value);
        }

        public ChartColorModel ColorModel
        {
            get => _colorModel;
            set => _colorModel = ChartContext.Pass(this, value);
        }

        public ObservableCollection<ChartBehavior> ChartBehaviors { get; } = new ObservableCollection<ChartBehavior>();

        public Color AreaBackgroundColor { get; set; } = Color.Default;

        /// <summary>
        /// Always returns the same fixed image, whatever the chart holds. Syncfusion's chart
        /// returns a rendering of the chart as it is drawn.
        /// </summary>
        public Stream GetStream()
        {
            return new MemoryStream(Convert.FromBase64String(BlankPng));
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            ChartContext.PassAll(this, _series);
            ChartContext.PassAll(this, ChartBehaviors);
            ChartContext.Pass(this, _primaryAxis);
            ChartContext.Pass(this, _secondaryAxis);
            ChartContext.Pass(this, _title);
            ChartContext.Pass(this, _legend);
            ChartContext.Pass(this, _colorModel);
        }

        private void OnPartsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            ChartContext.PassAll(this, e.NewItems?.Cast<BindableObject>());
        }
    }

    public class ChartSeriesCollection : ObservableCollection<ChartSeries>
    {
    }

    public class ChartTitle : BindableObject
    {
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(ChartTitle));

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }
    }

    public class ChartLegend : BindableObject
    {
        public ChartLegendOverflowMode OverflowMode { get; set; }

        public bool ToggleSeriesVisibility { get; set; }
    }

    public class ChartColorModel : BindableObject
    {
        public ChartColorPalette Palette { get; set; }

        public IList<Color> CustomBrushes { get; set; }
    }

    public abstract class ChartBehavior : BindableObject
    {
    }

    public class ChartZoomPanBehavior : ChartBehavior
    {
        public bool EnableSelectionZooming { get; set; }

        public ZoomMode ZoomMode { get; set; }
    }

    public class ChartTrackballBehavior : ChartBehavior
    {
        public TrackballLabelDisplayMode LabelDisplayMode { get; set; }

        public bool ShowLabel { get; set; }

        public bool ShowLine { get; set; }
    }

    // Hands a chart part the binding context of what holds it.
    internal static class ChartContext
    {
        public static T Pass<T>(BindableObject owner, T part) where T : BindableObject
        {
            if (part != null)
            {
                BindableObject.SetInheritedBindingContext(part, owner.BindingContext);
            }
            return part;
        }

        public static void PassAll<T>(BindableObject owner, IEnumerable<T> parts) where T : BindableObject
        {
            foreach (var part in parts ?? Enumerable.Empty<T>())
            {
                Pass(owner, part);
            }
        }
    }
}
