// Stands in for the enums of Syncfusion's chart (Syncfusion.SfChart.XForms), with the members the app uses.
namespace Syncfusion.SfChart.XForms
{
    public enum DataMarkerPosition
    {
        Auto,
        Inner,
        Center,
        Outer,
        Top
    }

    public enum CircularSeriesDataMarkerPosition
    {
        OutsideExtended
    }

    public enum ConnectorLineType
    {
        Bezier
    }

    public enum NumericalPadding
    {
        Normal
    }

    public enum ChartColorPalette
    {
        Metro,
        Custom
    }

    public enum ChartLegendOverflowMode
    {
        Wrap,
        Scroll
    }

    public enum ZoomMode
    {
        X
    }

    public enum TrackballLabelDisplayMode
    {
        NearestPoint
    }
}
