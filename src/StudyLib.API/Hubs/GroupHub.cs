/*
 * Lets code outside a hub connection push SignalR messages. Program stores the hub context in the
 * static property, and each static method broadcasts to every connected client under a method name
 * that clients subscribe to.
 */
using System.Collections.Generic;
using Microsoft.AspNetCore.SignalR;

namespace StudyLib.API
{
    public class GroupHub : Hub
    {
        public static IHubContext<GroupHub> HubContext { get; set; }

        public static void NotifyGroup(GroupHubNotifyTypes type, string id)
        {
            // The send is not awaited, so the call returns before delivery. The enum travels as
            // its name.
            HubContext.Clients.All.SendAsync("NotifyGroup", type.ToString(), id);
        }

        public static void NotifyAdmin(GroupHubNotifyTypes type, string id)
        {
            HubContext.Clients.All.SendAsync("NotifyAdmin", type.ToString(), id);
        }

        public static void SentGroups(IEnumerable<object> groups)
        {
            HubContext.Clients.All.SendAsync("SentGroups", groups);
        }

        public static void SentPendingRequests(IEnumerable<object> counts)
        {
            HubContext.Clients.All.SendAsync("SentPendingRequests", counts);
        }
    }
}
