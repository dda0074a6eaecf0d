namespace RemotePowerManagementShared
{
    public enum UserReaction
    {
        Default = 0,
        Unknown = 1,
        ResponseYes = 2,
        ResponseNo = 3,
        Timeout = 4
    }
}
