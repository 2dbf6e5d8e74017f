/*
 * Declares one operation that shows a text badge, with its colors, on a page's toolbar item.
 */
using Xamarin.Forms;

namespace JalviVo.Services.Interfaces
{
	public interface IToolbarItemBadgeService
	{
		/// <summary>
		/// Sets the badge.
		/// </summary>
		void SetBadge(Page page, ToolbarItem item, int toolbarItemIndex, string value, Color backgroundColor, Color textColor);
	}
}
