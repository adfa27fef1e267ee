/*
 * Sets the person Rollbar attaches to later reports by reconfiguring the shared instance's payload
 * additions with that id, email and username.
 */
using Rollbar;
using Rollbar.DTOs;

namespace BuckShot.Services
{
    public static class RollbarHelper
    {
        //the person that Rollbar reports against
        public static void SetRollbarReportingUser(string id, string email, string userName)
        {
            Person person = new Person(id) { Email = email, UserName = userName };
            RollbarLocator.RollbarInstance.Config.RollbarPayloadAdditionOptions.Reconfigure(new RollbarPayloadAdditionOptions(person, null));
        }
    }
}
