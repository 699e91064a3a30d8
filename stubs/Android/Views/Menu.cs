// Stand-in for Android.Views.IMenu and IMenuItem, filled from Resources/menu/<name>.xml.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Util;

namespace Android.Views
{
    public interface IMenuItem
    {
        int ItemId { get; }
    }

    public interface IMenu
    {
        IMenuItem FindItem(int id);
        IMenuItem GetItem(int index);
        int Size();
        bool PerformIdentifierAction(int id, MenuPerformFlags flags);
    }

    [Flags]
    public enum MenuPerformFlags
    {
        None = 0,
        PerformNoClose = 1
    }

    // Stand-in only as a public class: an item of a menu, e.g. for the phone to hand to Activity.OnOptionsItemSelected.
    public class MenuItem : Java.Lang.Object, IMenuItem
    {
        public MenuItem(int id, string title)
        {
            ItemId = id;
            Title = title;
        }

        public int ItemId { get; }

        public string Title { get; }

        public override string ToString() => $"{AppResources.Name("Id", ItemId) ?? ItemId.ToString()} \"{Title}\"";
    }

    // A menu whose items, when performed, go to the owner's callback (e.g. NavigationView's NavigationItemSelected).
    internal class Menu : Java.Lang.Object, IMenu
    {
        readonly Func<IMenuItem, bool> selected;

        public Menu(Func<IMenuItem, bool> selected)
        {
            this.selected = selected;
        }

        public List<MenuItem> Items { get; } = new List<MenuItem>();

        public IMenuItem FindItem(int id) => Items.FirstOrDefault(i => i.ItemId == id);
        public IMenuItem GetItem(int index) => Items[index];
        public int Size() => Items.Count;

        public bool PerformIdentifierAction(int id, MenuPerformFlags flags)
        {
            var item = FindItem(id);
            return item != null && selected != null && selected(item);
        }

        // Adds the <item>s of a menu resource (groups and submenus flattened).
        public void Inflate(Context context, int menuRes)
        {
            var xml = AppResources.Xml("menu", "Menu", menuRes) ?? throw new InflateException($"Menu resource ID #0x{menuRes:x} not found");
            foreach (var e in xml.Descendants().Where(e => e.Name.LocalName == "item"))
            {
                var a = new XmlAttributeSet(e);
                var titleId = AppResources.Reference(a["title"]);
                Items.Add(new MenuItem(AppResources.Reference(a["id"]) ?? 0, titleId != null ? context.Resources.GetString(titleId.Value) : a["title"]));
            }
        }
    }
}
