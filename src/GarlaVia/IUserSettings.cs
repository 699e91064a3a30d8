/*
 * Async flags say whether to show the privacy policy, tutorial and registration; setters record
 * them as accepted, finished or skipped.
 */
using System.Threading.Tasks;

namespace GarlaVia
{
    public interface IUserSettings
    {
        Task<bool> ShowPrivacyPolicy { get; }
        Task<bool> ShowTutorial { get; }
        Task<bool> ShowRegistration { get; }

        Task SetPrivacyPolicyAccepted();
        Task SetTutorialFinished();
        Task SetRegistrationSkip();
    }
}
