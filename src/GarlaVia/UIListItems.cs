/*
 * Settable UI list item whose UpdateId mirrors Id, plus a generic form that carries a typed Data
 * payload.
 */
namespace GarlaVia
{
    public class UIListItem : IUIListItem
    {
        public string Id { get; set; }
        public string UpdateId => Id;
        public string UITitle { get; set; }
        public string UIText { get; set; }
        public string UIIcon { get; set; }
        public string UIColor { get; set; }
        public string UIAction { get; set; }
        public string UIItemType { get; set; }
        public bool UISelectedState { get; set; }
    }

    public class UIListItem<T> : UIListItem
    {
        public T Data { get; set; }
    }
}
