namespace GarlaVia
{
    /// <summary>
    /// View abstraction for item within a list of items
    /// </summary>
    public interface IUIListItem
    {
        string Id { get; }
        string UpdateId { get; }
        string UIItemType { get; }
        string UITitle { get; }
        string UIText { get; }
        string UIIcon { get; }
        string UIColor { get; }
        string UIAction { get; }
        /// <summary>
        /// UISelectedState is the only settable member; every other member here is read-only.
        /// </summary>
        bool UISelectedState { get; set; }
    }
}
