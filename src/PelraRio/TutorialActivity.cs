/*
 * Three-page tutorial in a ViewPager with dot tabs and a single Next button. Selecting the last
 * page, position 2, relabels the button. Tapping it there records the tutorial as finished in
 * App.UserSettings and closes the screen. The back key and the home item are swallowed, so neither
 * leaves the tutorial.
 */
using Android.App;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V4.App;
using Android.Text;
using Android.Views;
using Android.Widget;
using System;
using Fragment = Android.Support.V4.App.Fragment;

namespace PelraRio
{
    [Activity(Label = "@string/app_name", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class TutorialActivity : BaseActivity
    {
        Button buttonNext;

        protected override int LayoutResource => Resource.Layout.activity_tutorial;

        protected override void SetupUI()
        {
            base.SetupUI();

            SetTitle(Resource.String.exp2_title, false);

            buttonNext = FindViewById<Button>(Resource.Id.buttonNext);

            var pager = FindViewById<Android.Support.V4.View.ViewPager>(Resource.Id.viewPager);
            pager.Adapter = new ViewPagerAdapter(this);            
            // The label follows the selected page: position 2 gets tutorial_got_it, and any other
            // position gets next. For example, swiping back from page 2 to page 1 restores next.
            pager.PageSelected += (sender, e) =>
            {
                if (e.Position == 2)
                {
                    buttonNext.SetText(Resource.String.tutorial_got_it);
                }
                else
                {
                    buttonNext.SetText(Resource.String.next);
                }
            };

            var tabLayout = FindViewById<TabLayout>(Resource.Id.tabDots);
            // Links the tabs to the pager. The tabs take their titles from the adapter, which
            // returns empty text.
            tabLayout.SetupWithViewPager(pager);

            // On page 2 the finished flag is saved, awaited, and then the screen finishes. The
            // last line moves forward one page with smooth scrolling, for example from 0 to 1.
            buttonNext.Click += async (sender, e) =>
            {
                if (pager.CurrentItem == 2)
                {
                    await App.UserSettings.SetTutorialFinished();
                    Finish();
                }

                pager.SetCurrentItem(pager.CurrentItem + 1, true);
            };
        }
        
        /// <summary>
        /// Not calling base stops the back key from closing the tutorial.
        /// </summary>
        public override void OnBackPressed()
        {            
            //do nothing
        }

        /// <summary>
        /// Consumes the home item without closing, matching the back key.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Android.Resource.Id.Home)
            {
                //do nothing
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// Creates each page fragment on first request and caches it in a fixed three-slot array.
        /// Count is therefore 3, and repeated GetItem calls return the same instance.
        /// </summary>
        class ViewPagerAdapter : FragmentPagerAdapter
        {
            readonly Fragment[] fragments;
            readonly TutorialActivity activity;

            public ViewPagerAdapter(TutorialActivity activity)
                : base(activity.SupportFragmentManager)
            {
                this.activity = activity;
                fragments = new Fragment[3];
            }

            public override int Count => fragments.Length;

            /// <summary>
            /// Positions 0 to 2 map to the three fragment classes. Any other position throws with
            /// the position in the message.
            /// </summary>
            public override Fragment GetItem(int position)
            {
                switch (position)
                {
                    case 0:
                        if (fragments[0] == null)
                            fragments[0] = new TutorialFragment1();
                        return fragments[0];

                    case 1:
                        if (fragments[1] == null)
                            fragments[1] = new TutorialFragment2();
                        return fragments[1];

                    case 2:
                        if (fragments[2] == null)
                            fragments[2] = new TutorialFragment3();
                        return fragments[2];

                    default:
                        throw new InvalidOperationException("position not supported: " + position);
                }
            }
            
            /// <summary>
            /// Returns empty text for every page, so the tabs show no titles.
            /// </summary>
            public override Java.Lang.ICharSequence GetPageTitleFormatted(int position) 
            {
                return new SpannableString("");
            }
        }

        /// <summary>
        /// Each fragment only inflates its own layout, without attaching it to the container,
        /// because the pager adds the view itself.
        /// </summary>
        class TutorialFragment1 : Fragment
        {
            public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
            {
                return inflater.Inflate(Resource.Layout.fragment_tutorial_1, container, false);
            }
        }

        /// <summary>
        /// Same as the first fragment, with the second tutorial layout.
        /// </summary>
        class TutorialFragment2 : Fragment
        {
            public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
            {
                return inflater.Inflate(Resource.Layout.fragment_tutorial_2, container, false);
            }
        }

        /// <summary>
        /// Same again with the third layout. On this page Next becomes the finishing action.
        /// </summary>
        class TutorialFragment3 : Fragment
        {
            public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
            {
                return inflater.Inflate(Resource.Layout.fragment_tutorial_3, container, false);
            }
        }

    }
}
