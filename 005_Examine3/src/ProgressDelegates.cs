/*
 * Delegate types for reporting a new progress status text and a new numeric progress value.
 */
namespace Examine3
{
    public delegate void NotifyProgressStatusChanged(string newStatus);

    public delegate void NotifyProgressStepChanged(double newValue);
}
