// Stands in for the enums and event arguments of Syncfusion's list view (Syncfusion.SfListView.XForms).
using System;
using System.Collections.Generic;
using Syncfusion.DataSource.Extensions;

namespace Syncfusion.ListView.XForms
{
    public enum ItemType
    {
        Record,
        GroupHeader
    }

    public enum AutoFitMode
    {
        None,
        Height
    }

    /// <summary>
    /// SingleDeselect, which Syncfusion's list view offers, is not declared here.
    /// </summary>
    public enum SelectionMode
    {
        None,
        Single,
        Multiple
    }

    public enum Orientation
    {
        Vertical,
        Horizontal
    }

    /// <summary>
    /// Only Tap is declared, while Syncfusion's list view also offers DoubleTap and Hold as
    /// selection gestures.
    /// </summary>
    public enum TouchGesture
    {
        Tap
    }

    public class ItemTappedEventArgs : EventArgs
    {
        public ItemTappedEventArgs(ItemType itemType, object itemData)
        {
            ItemType = itemType;
            ItemData = itemData;
        }

        public ItemType ItemType { get; }

        public object ItemData { get; }
    }

    public class ListViewLoadedEventArgs : EventArgs
    {
        internal ListViewLoadedEventArgs()
        {
        }
    }

    public class GroupExpandCollapseChangingEventArgs : EventArgs
    {
        internal GroupExpandCollapseChangingEventArgs(List<GroupResult> groups)
        {
            Groups = groups;
        }

        public List<GroupResult> Groups { get; }
    }

    public class GroupExpandCollapseChangedEventArgs : EventArgs
    {
        internal GroupExpandCollapseChangedEventArgs(List<GroupResult> groups)
        {
            Groups = groups;
        }

        public List<GroupResult> Groups { get; }
    }

    public class QueryItemSizeEventArgs : EventArgs
    {
        internal QueryItemSizeEventArgs(ItemType itemType, object itemData, double itemSize)
        {
            ItemType = itemType;
            ItemData = itemData;
            ItemSize = itemSize;
        }

        public ItemType ItemType { get; }

        public object ItemData { get; }

        public double ItemSize { get; set; }

        public bool Handled { get; set; }
    }
}
