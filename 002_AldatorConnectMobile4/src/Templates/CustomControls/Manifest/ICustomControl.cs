/*
 * Describes a plug-in: its name, its runtime Type, and the companies it lists.
 */
using System;
using System.Collections.Generic;

namespace Aldator.ConnectMobile4.Templates.CustomControls.Manifest
{
    public interface ICustomControl
    {
        List<string> Companies { get; }
        string PlugInName { get; }
        Type PlugInType { get; }
    }
}
