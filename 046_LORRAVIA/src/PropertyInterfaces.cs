/*
 * Declares one-member interfaces, each exposing a single value such as adhesion, area, bond
 * strength, extent or friction angle, plus contracts for unstaged property application and for
 * design-factor and pullout-stripping property trees.
 */
namespace LORRAVIA
{
    public interface IAdhesion
    {
        double Adhesion { get; }
    }

    public interface IAreaProperty
    {
        double Area { get; }
    }

    public interface IBondStrength
    {
        double BondStrength { get; }
    }

    public interface IExcessPorePressure
    {
        bool IsExcessPPOn { get; }
    }

    public interface IExtentProperty
    {
        double Extent { get; }
    }

    public interface IFrictionAngle
    {
        double FrictionAngle { get; }
    }

    /// <summary>
    /// Interface for applying properties that are not staged.
    /// </summary>
    public interface IPropertyWithoutStage
    {
        /// <summary>
        /// Neither method takes a Stage, whereas IGraphGeometryNode.Materials pairs each
        /// PropertyData with a Stage.
        /// </summary>
        void ApplyProperty(GeometryNode gn, PropertyData p);
        PropertyData AppliedProperty(GeometryNode gn);
    }

    public interface IDesignFactors
    {
        RFCPropertyTree GetDesignFactorTree();
    }

    public interface IPulloutStripping
    {
        RFCPropertyTree GetPulloutStrippingTree();
    }
}
