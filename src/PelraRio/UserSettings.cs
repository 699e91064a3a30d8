/*
 * Onboarding flags kept as timestamps on App.Configuration. Each Show property is true while its
 * timestamp is unset, and false when no configuration has been loaded yet. Each setter stores the
 * current local time and saves through App.Database, so both must already be loaded.
 */
using GarlaVia;
using System;
using System.Threading.Tasks;

namespace PelraRio
{
    public class UserSettings : IUserSettings
    {
        public Task<bool> ShowPrivacyPolicy
        {
            // The value is computed synchronously and wrapped in a completed task.
            get { return Task.FromResult(App.Configuration != null && App.Configuration.PrivacyPolicyAcceptedOn == null); }
        }

        public Task<bool> ShowTutorial
        {
            get { return Task.FromResult(App.Configuration != null && App.Configuration.TutorialFinishedOn == null); }
        }

        public Task<bool> ShowRegistration
        {
            get { return Task.FromResult(App.Configuration != null && App.Configuration.RegistrationSkippedOn == null); }
        }

        public async Task SetPrivacyPolicyAccepted()
        {
            // Setting the timestamp makes ShowPrivacyPolicy false from now on, even before the
            // save finishes.
            App.Configuration.PrivacyPolicyAcceptedOn = DateTime.Now;
            await App.Database.UpdateConfiguration(App.Configuration);
        }

        public async Task SetTutorialFinished()
        {
            App.Configuration.TutorialFinishedOn = DateTime.Now;
            await App.Database.UpdateConfiguration(App.Configuration);
        }

        public async Task SetRegistrationSkip()
        {
            App.Configuration.RegistrationSkippedOn = DateTime.Now;
            await App.Database.UpdateConfiguration(App.Configuration);
        }
    }
}
