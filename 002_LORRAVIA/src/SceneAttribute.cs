using System;

namespace Scenes
{
    /// <summary>
    /// Marks a property as part of the saved scene settings; display says whether it is also
    /// listed in the scene's display table.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class SceneAttribute : Attribute
    {
        public bool display { get; }

        public SceneAttribute(bool display)
        {
            this.display = display;
        }
    }
}
