/*
 * Enum distinguishing service plugins from UI plugins by fixed integer values.
 */
namespace RalbeBexCommon.ObjectModel
{
    public enum OSPlugInType
    {
        ServicePlugIn = 0,
        UIPlugIn = 1,
    }

}
