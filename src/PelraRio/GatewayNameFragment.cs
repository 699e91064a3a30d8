/*
 * Lets the user edit the gateway's name during setup. The field is filled from
 * GatewaySetupActivity.GatewayName, and every edit is pushed back through SetGatewayName. That
 * call decides whether Continue is enabled.
 */
using Android.OS;
using Android.Support.V7.Widget;
using Android.Text;
using Android.Views;
using Android.Widget;
using GarlaVia;
using System;
using Android.Support.Design.Widget;

namespace PelraRio
{
    public class GatewayNameFragment : BaseFragment
    {
        private TextView title;
        private TextView text;

        private TextInputLayout userDefinedName;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var v = inflater.Inflate(Resource.Layout.fragment_gateway_setup_name, container, attachToRoot: false);

            title = v.FindViewById<TextView>(Resource.Id.main_title);
            text = v.FindViewById<TextView>(Resource.Id.main_text);

            userDefinedName = v.FindViewById<TextInputLayout>(Resource.Id.gateway_user_defined_name);

            // The handler is attached before SetupUI writes the stored name. Because of that
            // order, the prefill also runs HandleNameChanged, so a name that was already set
            // enables Continue at once.
            userDefinedName.EditText.AfterTextChanged += HandleNameChanged;

            SetupUI();

            return v;
        }

        private void SetupUI()
        {
            // The cast yields null when the fragment sits in another activity, and both methods
            // then do nothing.
            var activity = Activity as GatewaySetupActivity;

            if (activity != null)
            {
                userDefinedName.EditText.Text = activity.GatewayName;
            }
        }

        private void HandleNameChanged(object sender, AfterTextChangedEventArgs e)
        {
            var activity = Activity as GatewaySetupActivity;

            if (activity != null)
            {
                activity.SetGatewayName(userDefinedName.EditText.Text);
            }
        }
    }
}
