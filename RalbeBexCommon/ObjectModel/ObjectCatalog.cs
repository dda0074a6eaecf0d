/*
 * Enumerations for an AMT device's IP family preference and for log message severity.
 */
namespace RalbeBexCommon.ObjectModel
{
    public enum IpAddressFamilyType
    {
        Default,
        ForceIPv4,
        ForceIPv6
    }

    public enum LogMessageType
    {
        Error,
        Information,
        Warning
    }
}
