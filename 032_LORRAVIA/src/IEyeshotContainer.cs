namespace LORRAVIA
{
    /// <summary>
    /// Interface to ease the integration and recycling of code across different programs of the RFC family.
    /// </summary>
    public interface IEyeshotContainer
    {
        /// <summary>
        /// Lets shared code reach the Eyeshot view model without depending on one program's main
        /// class.
        /// </summary>
        EyeshotContainerViewModel EyeshotContainer {get;}

        /// <summary>
        /// Units go with the container, so shared code gets both from one source.
        /// </summary>
        Units Units {get;}
    }
}
