namespace LORRAVIA
{
    /// <summary>
    /// What a command needs its parameter to carry (see CommandList.AssertValidCommandParameter).
    /// </summary>
    public enum UICommandParameterType
    {
        /// <summary>Any of the kinds below.</summary>
        All,
        /// <summary>The workspace only.</summary>
        WORKSPACE,
        /// <summary>An active object (document view, project) to operate on.</summary>
        OperateOnActiveObject,
        /// <summary>The widget that sent the command; the active object may be missing.</summary>
        SenderAndOptionalActiveObject,
        /// <summary>A document view as the active object.</summary>
        ActiveDragDropControl,
    }
}
