using System;
using System.Collections.Generic;

namespace Scenes
{
    /// <summary>
    /// One saved scene of a project: an identity the project selects it by, and the settings each
    /// view stored for it.
    /// </summary>
    public class SceneModel
    {
        public Guid ID { get; set; } = Guid.NewGuid();

        public List<SceneSettings> SceneSettingsList { get; } = new List<SceneSettings>();
    }
}
