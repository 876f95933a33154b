/*
 * Exposes the login, registration, privacy policy and telemetry policy uris, and reports changes
 * through INotifyPropertyChanged.
 */
using System;
using System.ComponentModel;

namespace Milarex.AccountServices
{
    public interface IMilarexAccountWebLinks : INotifyPropertyChanged
    {
        Uri Login { get; }

        Uri Register { get; }

        Uri PrivacyPolicy { get; }

        Uri TelemetryPolicy { get; }
    }
}
