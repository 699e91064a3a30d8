/*
 * Gives fragments helpers for an empty-state view the caller passes in: they fill its title, text
 * and icon children by id and toggle its visibility, ignoring a null view or a missing child.
 * CanUpdateUi is true only while the fragment is added to an activity that is not finishing.
 */
using Android.Views;
using Android.Widget;
using PelraRio;

namespace GarlaVia
{
    public abstract class BaseFragment : Android.Support.V4.App.Fragment
    {
        protected bool CanUpdateUi => IsAdded && Activity != null && !Activity.IsFinishing;

        protected void SetEmptyStateTitle(View emptyState, int textId)
        {
            emptyState?.FindViewById<TextView>(Resource.Id.title)?.SetText(textId);
        }

        protected void SetEmptyStateText(View emptyState, int textId)
        {
            emptyState?.FindViewById<TextView>(Resource.Id.text)?.SetText(textId);
        }

        protected void SetEmptyStateIcon(View emptyState, int imageId)
        {
            emptyState?.FindViewById<ImageView>(Resource.Id.icon)?.SetImageResource(imageId);
        }

        protected void SetEmptyStateVisibility(View emptyState, bool isVisible)
        {
            emptyState?.SetVisible(isVisible, ViewStates.Gone);
        }
    }
}
