namespace RFC_Scripting.StageFactors
{
    /// <summary>
    /// Converts between the model's stage indices and the stage numbers a user sees.
    /// </summary>
    public static class StageIndexConverter
    {
        /// <summary>
        /// The model counts stages from 0 (see IStagedProject.getIndex); the user sees stage 1 first.
        /// </summary>
        public static int GetUIStageFromModelStage(int modelStage)
        {
            return modelStage + 1;
        }
    }
}
