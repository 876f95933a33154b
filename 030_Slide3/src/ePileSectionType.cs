/*
 * Pile cross-section shapes: uniform, tapered or bell, with no file-label attributes.
 */
namespace Slide3
{
    public enum ePileSectionType { E_CROSS_SECTION_UNIFORM, E_CROSS_SECTION_TAPERED, E_CROSS_SECTION_BELL };
}
