// Stands in for Prism's IActiveAware (Prism.Core), which no registry serves.
using System;

namespace Prism
{
    /// <summary>Told when the page it belongs to becomes the one shown, or stops being it.</summary>
    public interface IActiveAware
    {
        bool IsActive { get; set; }

        event EventHandler IsActiveChanged;
    }
}
