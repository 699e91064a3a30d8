/*
 * Shows the host MainActivity's plants as a list and offers a button to check for plant shares
 * sent by others. Tapping a plant asks the host to make it the active one. The share check steps
 * through four views: the check button gives way to a progress panel while the API and the share
 * store are queried. Then either a found panel with the pending count or an empty panel appears.
 * Tapping either panel brings the check button back, and the found panel also opens
 * IncomingPlantSharedActivity.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using GarlaVia;
using GarlaVia.Model;

namespace PelraRio
{
    public class MainChoosePlantFragment : BaseFragment
    {
        private RecyclerView list;
        private LinearLayoutManager listManager;
        private UIPlantAdapter listAdapter;
        private Button shareCheck;
        private ViewGroup shareProgress;
        private ViewGroup shareFound;
        private ViewGroup shareEmpty;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.fragment_main_callback, container, false);

            // Used without a null check, so the fragment must be attached to a MainActivity when
            // its view is created.
            MainActivity hostActivity = Activity as MainActivity;

            listManager = new LinearLayoutManager(Activity);
            listAdapter = new UIPlantAdapter(Activity, hostActivity.Plants);
            listAdapter.ItemClick += (sender, e) => { ExecuteMenuAction(e.Item); };

            list = view.FindViewById<RecyclerView>(Resource.Id.list);
            list.HasFixedSize = false;
            list.SetLayoutManager(listManager);
            list.SetAdapter(listAdapter);

            shareCheck = view.FindViewById<Button>(Resource.Id.shareCheckButton);
            shareProgress = view.FindViewById<ViewGroup>(Resource.Id.shareProgressLayout);
            shareFound = view.FindViewById<ViewGroup>(Resource.Id.shareFoundLayout);
            shareEmpty = view.FindViewById<ViewGroup>(Resource.Id.shareEmptyLayout);

            shareCheck.Click += HandleShareCheckClick;
            shareFound.Click += HandleShareFoundClick;
            shareEmpty.Click += HandleShareEmptyClick;

            View emptyStateLayout = view.FindViewById<View>(Resource.Id.emptyStateLayout);
            emptyStateLayout.FindViewById<TextView>(Resource.Id.title).SetText(Resource.String.no_tree_online_tile);
            emptyStateLayout.FindViewById<TextView>(Resource.Id.text).SetText(Resource.String.no_tree_online_text);
            emptyStateLayout.FindViewById<ImageView>(Resource.Id.icon).SetImageResource(Resource.Drawable.ic_empty_tree);
            // With no plants, the list is hidden and the empty-state panel, already filled with
            // its title, text and icon above, is shown instead.
            if (!hostActivity.Plants.HasItems)
            {
                UXSupport.SetVisible(list, false, ViewStates.Gone);
                UXSupport.SetVisible(emptyStateLayout, true, ViewStates.Invisible);
            }

            return view;
        }

        private async void HandleShareCheckClick(object sender, EventArgs e)
        {
            UXSupport.SetVisible(shareCheck, false, ViewStates.Gone);
            UXSupport.SetVisible(shareProgress, true, ViewStates.Invisible);

            // Asks the server for share updates first, then reads the pending ones from the local
            // share store.
            await App.Api.CheckIncomingPlantSharedUpdates();
            PlantShared[] incomingList = (await App.ShareStore.GetIncomingPlantsShared()).Where(x => x.Status == PlantSharedStatus.Pending).ToArray();
            // The fragment's view can be destroyed during the awaits above; without this check the
            // lookups below would act on a null View.
            if (View == null)
            {
                return;
            }
            if (incomingList.Length > 0)
            {
                // The pending count is formatted into the notification text, so 2 pending shares
                // put 2 into that string.
                View.FindViewById<TextView>(Resource.Id.shareFoundText).Text = UXSupport.GetFormattedText(Activity, Resource.String.incoming_plant_shared_notification_text_1, incomingList.Length);
                UXSupport.SetVisible(shareFound, true, ViewStates.Invisible);
            }
            else
            {
                UXSupport.SetVisible(shareEmpty, true, ViewStates.Invisible);
            }
            UXSupport.SetVisible(shareProgress, false, ViewStates.Gone);
        }

        private void HandleShareFoundClick(object sender, EventArgs e)
        {
            StartActivity(new Intent(Activity, typeof(IncomingPlantSharedActivity)));
            // Resets the panel so the user can check again after coming back.
            UXSupport.SetVisible(shareCheck, true, ViewStates.Invisible);
            UXSupport.SetVisible(shareFound, false, ViewStates.Gone);
        }


        private void HandleShareEmptyClick(object sender, EventArgs e)
        {
            UXSupport.SetVisible(shareCheck, true, ViewStates.Invisible);
            UXSupport.SetVisible(shareEmpty, false, ViewStates.Gone);
        }

        private async void ExecuteMenuAction(IUIListItem menuItem)
        {
            if (menuItem.UIItemType == UIListItemType.Plant)
            {
                MainActivity hostActivity = Activity as MainActivity;
                // Skipped when the fragment has no MainActivity host, for example after it has
                // been detached.
                if (hostActivity != null)
                {
                    await hostActivity.SetActivePlant(menuItem.Id);
                }
            }
        }
    }
}
