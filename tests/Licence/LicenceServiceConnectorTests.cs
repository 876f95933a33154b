using System;
using System.Collections.Generic;
using System.IO;
using Milarex.AccountServices;
using Milarex.Libraries.Logging;
using Milarex.Vulcan;
using Xunit;

namespace Tests.Licence
{
    public class LicenceServiceConnectorTests
    {
        /// <summary>
        /// The native licence library (mdf_c_licence.dll) is not on this machine: its loader keeps
        /// null, so every call into it, and with it the connector's construction (which asks the
        /// library for the licence format), fails with a NullReferenceException.
        /// </summary>
        [Fact]
        public void WithoutTheNativeLicenceLibrary_TheConnectorAndEveryLicenceCheckFail()
        {
            Assert.Throws<NullReferenceException>(() => new LicenceServiceConnector());
            Assert.Throws<NullReferenceException>(() => Milarex.Mdf.Licence.Licence.GetLicenceFormat());
            Assert.Throws<NullReferenceException>(
                () => Milarex.Mdf.Licence.Licence.CheckLicence("<licence/>", new[] { "740" }, DateTimeOffset.UtcNow));
            Assert.Throws<NullReferenceException>(
                () => Milarex.Mdf.Licence.Licence.RequestCachedSessionForProduct("Milarex.Vulcan.Envisage"));
        }

        /// <summary>
        /// The step the connector takes to reach the account broker: with no broker running and none
        /// to launch in the install folder, binding is refused and no session management is given.
        /// </summary>
        [Fact]
        public void BindingToTheAccountBroker_WithNoBrokerToReach_IsRefused()
        {
            string installDir = Path.Combine(Path.GetTempPath(), "MilarexAccountServices-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(installDir);
            File.WriteAllBytes(Path.Combine(installDir, "Milarex.AccountServices.Interfaces.dll"), new byte[0]);
            var log = new RecordingLogger();
            try
            {
                bool bound = MilarexAccountServiceLocator.BindAccountServiceAssemblies(
                    new MilarexAccountServiceLocator.BindingParams { OverrideInstallSearchLocation = installDir }, log);

                Assert.False(bound);
                Assert.Null(MilarexAccountServiceLocator.SessionManagement);
                Assert.Contains(log.Errors, e => e.StartsWith("Failed to start broker process with path")
                    && e.Contains(Path.Combine(installDir, "MilarexAccountBroker.exe")));
                Assert.Contains("Failed to connect to the Milarex Account broker service", log.Errors);
                Assert.Contains("Failed to connect to the Milarex Account Services broker.", log.Errors);
            }
            finally
            {
                Directory.Delete(installDir, true);
            }
        }

        private sealed class RecordingLogger : ILogger
        {
            public List<string> Errors { get; } = new List<string>();

            public void Trace(string message, params object[] args) { }

            public void Trace(Exception exception, string message, params object[] args) { }

            public void Info(string message, params object[] args) { }

            public void Info(Exception exception, string message, params object[] args) { }

            public void Warning(string message, params object[] args) { }

            public void Warning(Exception exception, string message, params object[] args) { }

            public void Error(string message, params object[] args) => Errors.Add(args.Length > 0 ? string.Format(message, args) : message);

            public void Error(Exception exception, string message, params object[] args) => Error(message, args);

            public void Critical(string message, params object[] args) { }

            public void Critical(Exception exception, string message, params object[] args) { }
        }
    }
}
