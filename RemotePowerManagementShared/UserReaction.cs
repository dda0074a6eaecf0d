/*
 * Lists the user and shutdown outcomes with explicit numeric values, so serialized numbers stay
 * fixed; Default (0) is what an unassigned UserReaction holds.
 */
namespace RemotePowerManagementShared
{
    public enum UserReaction
    {
        Default = 0,
        Unknown = 1,
        ResponseYes = 2,
        ResponseNo = 3,
        Timeout = 4,
        WaitingforResponse = 5,
        GracefulShutdown = 6,
        UserWantToShutdown = 7,
        UserWantToNotShutdown = 8,
        AbortShutdown = 9,
        NoResponse = 10,
        ForcedShutdown = 11
    }
}
