using System;
using System.Collections.Generic;
using System.Windows;

namespace LORRAVIA
{
    /// <summary>
    /// Provides an interface for the UI for specifying SlopeLimitData objects
    /// </summary>
    public interface ISlopeLimitWindow
    {
        /// <summary>
        /// Configures the window to edit a single input
        /// </summary>
        /// <param name="parent">Parent window</param>
        /// <param name="num_slope_limits">Number of slope limits contained</param>
        /// <param name="predefinedTypes">Predefined slope limit types</param>
        /// <param name="Validate">A prediate to validate user inputs. 
        /// Its first argument is the SlopeLimitData object being modified,
        /// the second argument is the old SlopeLimitData object at the given index, (may be null if the object is new)
        /// The function returns true being valid or throws an exception if invalid.
        /// </param>
        void InitializeWindow(Window parent, int num_slope_limits,
            List<SlopeLimitData.SlopeLimitType> predefinedTypes,
            Func<SlopeLimitData, SlopeLimitData,bool> Validate = null);

        /// <summary>
        /// Configures the window to edit the passed in property
        /// </summary>
        /// <param name="parent">Parent window</param>
        /// <param name="property">Property to edit</param>
        /// <param name="predefinedTypes">Predefined slope limit types</param>
        /// <param name="Validate">A prediate to validate user inputs. 
        /// Its first argument is the SlopeLimitData object being modified,
        /// the second argument is the old SlopeLimitData object at the given index, (may be null if the object is new)
        /// The function returns true being valid or throws an exception if invalid.
        /// </param>
        void InitializeWindow(Window parent, SlopeLimitData property, 
            List<SlopeLimitData.SlopeLimitType> predefinedTypes,
            Func<SlopeLimitData, SlopeLimitData, bool> Validate = null);

        /// <summary>
        /// Gets the SlopeLimitData given the UI input.
        /// </summary>
        SlopeLimitData GetSlopeLimitData();
    }
}
