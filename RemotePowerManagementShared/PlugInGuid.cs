/*
 * Exposes one fixed identifier as a static read-only value shared across the process.
 */
using System;

namespace RemotePowerManagementShared
{
    public class PlugInGuid
    {
        public static readonly Guid Id = new Guid("{94B4E966-99E3-4a9d-9BAD-E973A8AFD2F1}");
    }
}
