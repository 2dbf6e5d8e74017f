/*
 * Callback signature that passes one string of result data to its handler.
 */
namespace JalviVo.Views
{
    public delegate void ShowOrderResult(string data);
}
