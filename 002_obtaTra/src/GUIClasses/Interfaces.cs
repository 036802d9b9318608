using System;

namespace obtaTra.GUIClasses
{
    /// <summary>
    /// Expose whether something is selected, and a value to indicate that selection state has changed.
    /// </summary>
    interface ISelectable
    {
        /// <summary>
        /// Indicates whether this is selected.
        /// </summary>
        bool IsSelected { get; set; }
    }
    /// <summary>
    /// Expose information for grouping.
    /// </summary>
    interface IGroupable
    {
        /// <summary>
        /// The ID of this entity.
        /// </summary>
        Guid ID { get; }

        /// <summary>
        /// The ID of the parent of this entity, indicating which group it's in.
        /// </summary>
        Guid ParentID { get; set; }

        /// <summary>
        /// Indicates whether this is actually a group.
        /// </summary>
        bool IsGroup { get; set; }
    }
}
