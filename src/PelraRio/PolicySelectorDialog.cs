/*
 * Lists the access_policies entries and passes the tapped index to the host's
 * AccessPolicyPickerHandler; the cast requires the host to be PermissionsEditActivity.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;

namespace PelraRio
{
    public class PolicySelectorDialog : DialogFragment
    {
        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            var builder = new AlertDialog.Builder(Activity);
            builder.SetTitle(Resource.String.policy_menu);
            builder.SetItems(Resource.Array.access_policies, new EventHandler<DialogClickEventArgs>(((PermissionsEditActivity)this.Activity).AccessPolicyPickerHandler));

            return builder.Create();
        }
    }
}
