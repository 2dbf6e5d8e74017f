/*
 * Callback signature that passes a single integer count to its handler.
 */
namespace JalviVo.ViewModels
{
    public delegate void UpdateBasketCount(int count);
}
