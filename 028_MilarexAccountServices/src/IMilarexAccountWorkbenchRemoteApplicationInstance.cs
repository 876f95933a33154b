/*
 * Identifies an application running in a workbench session by its name and version.
 */
using System;

namespace Milarex.AccountServices
{
    public interface IMilarexAccountWorkbenchRemoteApplicationInstance
    {
        string Name { get; }

        Version Version { get; }
    }
}
