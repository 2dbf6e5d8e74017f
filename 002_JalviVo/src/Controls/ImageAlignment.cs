/*
 * Two-value choice of left or right image placement.
 */
namespace JalviVo.Controls
{
    public enum ImageAlignment
    {
        Left,
        Right
    }
}
