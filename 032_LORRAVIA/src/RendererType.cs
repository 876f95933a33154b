namespace LORRAVIA
{
    /// <summary>
    /// Indicates the type of contour renderer with different internal draw data format.
    /// </summary>
    public enum RendererType
    {
        /// <summary>
        /// Contour renderers of this type draw meshes to stage node views which do not
        /// use the external textures when the texture mapping render technique is selected on the settings page.
        /// </summary>
        GraphicsDataEntity,
        /// <summary>
        /// Renderers of this type draw meshes to stage node views with external textures.
        /// depending on the selection in the settings page.
        /// </summary>
        TextureMapping
    };
}
