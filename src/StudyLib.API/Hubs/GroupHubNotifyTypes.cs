/*
 * Notification kinds sent to clients by name, so renaming one changes the message.
 */
namespace StudyLib.API
{
    public enum GroupHubNotifyTypes
    {
        PendingRequest,
        ApprovedRequest,
        DeniedRequest,
        RequestApprovedUserNotify,
        RequestCanceledUserNotify
    }
}
