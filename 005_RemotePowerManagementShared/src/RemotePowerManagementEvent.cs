using System;

namespace RemotePowerManagementShared
{
    [Serializable]
    public class RemotePowerManagementEvent
    {
        public int UserReaction { get; set; }
        public int SystemId { get; set; }
        public DateTime Timestamp { get; set; }
    }
}
