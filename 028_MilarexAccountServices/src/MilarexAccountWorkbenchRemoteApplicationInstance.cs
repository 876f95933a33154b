using System;
using System.Runtime.Serialization;

namespace Milarex.AccountServices
{
    /// <summary>
    /// Represents a remote application instance and provides information about it.
    /// </summary>
    [DataContract]
    public class MilarexAccountWorkbenchRemoteApplicationInstance : MilarexAccountWorkbenchRemoteApplicationInstanceBase
    {
        /// <summary>
        /// Constructs a new instance.
        /// </summary>
        /// <param name="version">The remote application's version.</param>
        /// <param name="name">The remote application's name.</param>
        public MilarexAccountWorkbenchRemoteApplicationInstance(string name, Version version) : base(name, version)
        {
        }
    }

    /// <summary>
    /// Represents a remote application instance and provides information about it.
    /// </summary>
    [DataContract]
    public abstract class MilarexAccountWorkbenchRemoteApplicationInstanceBase
        : IMilarexAccountWorkbenchRemoteApplicationInstance
    {
        /// <summary>
        /// Constructs a new instance.
        /// </summary>
        /// <param name="version">The remote application's version.</param>
        /// <param name="name">The remote application's name.</param>
        public MilarexAccountWorkbenchRemoteApplicationInstanceBase(string name, Version version)
        {
            // Both values are stored as given with no null check. The setters are protected, so
            // after construction only derived types can change them, while deserialisation can
            // still fill them through the DataMember attributes.
            Name = name;
            Version = version;
        }

        /// <summary>
        /// Gets the remote application's name.
        /// </summary>
        [DataMember]
        public string Name { get; protected set; }

        /// <summary>
        /// Gets the remote application's version.
        /// </summary>
        [DataMember]
        public Version Version { get; protected set; }
    }
}
