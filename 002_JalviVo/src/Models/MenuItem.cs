namespace JalviVo.Models
{
    /// <summary>
    /// An entry of the drawer menu. Items are grouped by GroupTitle; PageName is where the item
    /// navigates, inside a NavigationPage unless UseNavigationPage is turned off.
    /// </summary>
    public class MenuItem
    {
        public string GroupTitle { get; set; }
        public string Title { get; set; }
        public string PageName { get; set; }
        public string Icon { get; set; }
        public bool IsModal { get; set; }
        public bool UseNavigationPage { get; set; } = true;
    }
}
