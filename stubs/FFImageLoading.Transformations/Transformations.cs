// Stands in for FFImageLoading's image transformations (FFImageLoading.Transformations): they keep their
// settings; no image is drawn here.
using FFImageLoading.Work;

namespace FFImageLoading.Transformations
{
    public class CircleTransformation : ITransformation
    {
    }

    public class RoundedTransformation : ITransformation
    {
        public double Radius { get; set; }

        public double CropWidthRatio { get; set; } = 1;

        public double CropHeightRatio { get; set; } = 1;

        public double BorderSize { get; set; }
    }
}
