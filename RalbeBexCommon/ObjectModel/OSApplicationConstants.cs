/*
 * Enums with fixed integer values for system kind, object kind and plugin add/remove events.
 */
namespace RalbeBexCommon.ObjectModel
{
    public enum SystemType
    {
        Unknown = 0,
        Desktop = 1,
        Laptop = 2,
    };

    public enum ObjectType
    {
        Client = 0,
        Plugin = 1,
    }

    public enum PluginEventType
    {
        Added = 0,
        Removed = 1,
    }
}
