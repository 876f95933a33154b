/*
 * Exposes the machine name and a host ID read once from the native system library into a 32-byte
 * buffer. A negative native result throws, and Lazy keeps that exception for later reads.
 */
using System;
using System.Text;

namespace Milarex.Mdf.Core
{
    public static class Host
    {
        public static string Name => Environment.MachineName;

        public static string Id => LazyId.Value;

        private static string GetId()
        {
            byte[] buffer = new byte[32];
            if (NativeDlls.System.HostId.Invoke(buffer, (uint)buffer.Length) < 0)
            {
                throw new Exception("Error retrieving host ID");
            }
            return Encoding.UTF8.GetString(buffer, 0, buffer.Length);
        }

        private static readonly Lazy<string> LazyId = new Lazy<string>(GetId);
    }
}
