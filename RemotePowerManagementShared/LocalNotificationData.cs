/*
 * Carries one user's reaction for a system identified by a Guid, with a timestamp.
 */
using System;

namespace RemotePowerManagementShared
{
    [Serializable]
    public class LocalNotificationData
    {
        public UserReaction UserReaction { get; set; }
        public Guid SystemId { get; set; }
        public DateTime Timestamp { get; set; }
    }
}
