/*
 * Keeps a fixed list of named colors as UIColorItem entries, all inactive at the start. At most
 * one of them is active at a time. SetActive and GetActiveColor both depend on that single-active
 * rule, because SingleOrDefault throws if two items match.
 */
using System.Collections.Generic;
using System.Linq;
using GarlaVia;
using PelraRio.ViewModel;

namespace PelraRio  
{
    public class ColorViewModel : UIModelBase {
        private static string[] colors = new [] {
            "red", "pink", "purple", "deep_purple", "indigo", "blue", "light_blue", "cyan", "teal", "green",
            "deep_orange", "brown"
        };

        public List<UIColorItem> Items  { get; }

        public ColorViewModel() {
            this.Items = new List<UIColorItem>();
            foreach (string color in colors) {
                this.Items.Add(new UIColorItem(color, false));
            }
        }

        /// <summary>
        /// The old active item is cleared first, and then the item whose Color equals item.Color is
        /// marked active. The match is by value, so a different instance with the same name also
        /// works. A null Color, or a name that is not in the list, leaves nothing active. Observers
        /// are notified in every case, and item itself must not be null.
        /// </summary>
        public void SetActive(UIColorItem item) {
            var _active = this.Items.SingleOrDefault(_ => _.IsActive);
            // Deactivate old active

            if (_active != null) {
                _active.IsActive = false;
            }

            if (item.Color != null) {
                var _next = this.Items.SingleOrDefault(_ => _.Color == item.Color);
                if (_next != null) {
                    _next.IsActive = true;
                }
            }

            OnModelChanged();
        }

        public UIColorItem GetActiveColor() {
            return this.Items.SingleOrDefault(_ => _.IsActive);
        }
    }
}
