/*
 * Declares a handler for smoothing changes that passes one string key.
 */
namespace LORRAVIA
{
    public delegate void SmoothingChangedEventHandler(string key);
}
