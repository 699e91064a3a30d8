/*
 * Asks the API which version messages apply to this app build, keeps them sorted newest build
 * first, and reports whether any came back. IsBlocking then says whether any kept message is
 * blocking. Messages changes only on a successful call.
 */
using GarlaVia;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace PelraRio
{
    public class VersionCheckViewModel : UIModelBase
    {
        public async Task<bool> Check(string applicationName, int buildNumber)
        {
            ApiResult<List<VersionManagement>> result = await App.Api.VersionCheck(applicationName, buildNumber);

            if (result.IsOk)
            {
                Messages = result.Data.OrderByDescending(x => x.BuildNumber).ToList();

                return Messages.Count > 0;
            }

            return false;
        }

        public List<VersionManagement> Messages { get; private set; }

        public bool IsBlocking
        {
            get { return Messages.Where(x => x.IsBlocking).ToList().Count > 0; }    
        }
    }
}
