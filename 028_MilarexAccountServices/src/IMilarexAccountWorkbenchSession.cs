/*
 * Describes a workbench session by process id, its active application and a read-only list of
 * running applications, and reports changes through INotifyPropertyChanged.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace Milarex.AccountServices
{
    public interface IMilarexAccountWorkbenchSession : INotifyPropertyChanged
    {
        int ProcessId { get; }


        IMilarexAccountWorkbenchRemoteApplicationInstance ActiveApplication { get; }

        IReadOnlyList<IMilarexAccountWorkbenchRemoteApplicationInstance> RunningApplications { get; }
    }
}
