using LORRAVIA;

namespace Tooler.Utils
{
    /// <summary>
    /// Finds a name that a <see cref="NameUtility"/> does not hold yet, in its own style
    /// ("Name", then "Name 2", "Name 3", ...), for a new or copied item.
    /// </summary>
    public static class Namer
    {
        /// <summary>
        /// Returns <paramref name="name"/> when it is free, else the first free "name n" for n from 2
        /// up to <paramref name="maxTries"/>. When every one of those is taken the name is returned
        /// as given, and the caller's AddOrMakeUniqueName numbers it.
        /// </summary>
        public static string TryGetUniqueName(NameUtility names, string name, int maxTries = 5000)
        {
            if (!names.Exists(name))
            {
                return name;
            }

            for (int i = 2; i <= maxTries; i++)
            {
                string candidate = name + " " + i;
                if (!names.Exists(candidate))
                {
                    return candidate;
                }
            }

            return name;
        }
    }
}
