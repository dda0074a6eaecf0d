/*
 * Records a user's reaction for a system identified by an integer rather than a Guid, together
 * with a timestamp.
 */
using System;

namespace RemotePowerManagementShared
{
    [Serializable]
    public class RemotePowerManagementEvent
    {
        public UserReaction UserReaction { get; set; }
        public int SystemId { get; set; }
        public DateTime Timestamp { get; set; }
    }
}
