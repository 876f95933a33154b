/*
 * Groups the seven overlay items that make up one viewport legend: title, subtitle, date, two unit
 * texts and two images. They can then be attached to, detached from, and shown or hidden on a
 * viewport layout as one unit. Texts go to the layout's text overlay drawer and images to its
 * screen overlay drawer.
 */
namespace LORRAVIA
{
    using System.Collections.Generic;
    using Eyeshot3DView;

    public struct ViewportLegendData
    {
        public OverlayText TitleOverlayText;
        public OverlayText SubtitleOverlayText;
        public OverlayText DateOverlayText;
        public OverlayImage ValuesOverlayImage;
        public OverlayImage RectanglesOverlayImage;
        public OverlayText MinUnitText;
        public OverlayText MaxUnitText;

        /// <summary>
        /// Removing an item that is not in a list leaves that list unchanged, so calling this on a
        /// layout that lacks the legend is harmless.
        /// </summary>
        public void RemoveFromViewportLayout(Render.BaseViewportLayout vp)
        {
            vp.TextOverlayDrawer.Texts.Remove(TitleOverlayText);
            vp.TextOverlayDrawer.Texts.Remove(SubtitleOverlayText);
            vp.TextOverlayDrawer.Texts.Remove(DateOverlayText);
            vp.ScreenOverlayDrawer.Images.Remove(ValuesOverlayImage);
            vp.ScreenOverlayDrawer.Images.Remove(RectanglesOverlayImage);
            vp.TextOverlayDrawer.Texts.Remove(MinUnitText);
            vp.TextOverlayDrawer.Texts.Remove(MaxUnitText);
        }

        /// <summary>
        /// Checks each item by ID before adding it, so repeated calls never add a second entry with
        /// the same ID. The struct is copied into temp because lambdas inside a struct's instance
        /// methods cannot capture this.
        /// </summary>
        public void AddToViewportLayoutIfNotThere(Render.BaseViewportLayout vp)
        {
            var temp = this;
            if (!vp.TextOverlayDrawer.Texts.Exists(x => x.ID == temp.TitleOverlayText.ID))
            {
                vp.TextOverlayDrawer.Texts.Add(TitleOverlayText);
            }

            if (!vp.TextOverlayDrawer.Texts.Exists(x => x.ID == temp.SubtitleOverlayText.ID))
            {
                vp.TextOverlayDrawer.Texts.Add(SubtitleOverlayText);
            }

            if (!vp.TextOverlayDrawer.Texts.Exists(x => x.ID == temp.DateOverlayText.ID))
            {
                vp.TextOverlayDrawer.Texts.Add(DateOverlayText);
            }

            if (!vp.ScreenOverlayDrawer.Images.Exists(x => x.ID == temp.RectanglesOverlayImage.ID))
            {
                vp.ScreenOverlayDrawer.Images.Add(RectanglesOverlayImage);
            }

            if (!vp.ScreenOverlayDrawer.Images.Exists(x => x.ID == temp.ValuesOverlayImage.ID))
            {
                vp.ScreenOverlayDrawer.Images.Add(ValuesOverlayImage);
            }

            if (!vp.TextOverlayDrawer.Texts.Exists(x => x.ID == temp.MinUnitText.ID))
            {
                vp.TextOverlayDrawer.Texts.Add(MinUnitText);
            }

            if (!vp.TextOverlayDrawer.Texts.Exists(x => x.ID == temp.MaxUnitText.ID))
            {
                vp.TextOverlayDrawer.Texts.Add(MaxUnitText);
            }
        }

        /// <summary>
        /// True when any one of the seven items is visible, not only when all of them are.
        /// </summary>
        public bool IsVisible()
        {
            return TitleOverlayText.visible ||
                SubtitleOverlayText.visible ||
                DateOverlayText.visible ||
                ValuesOverlayImage.visible ||
                RectanglesOverlayImage.visible ||
                MinUnitText.visible ||
                MaxUnitText.visible;
        }

        public void SetVisible(bool visible)
        {
            TitleOverlayText.visible = visible;
            SubtitleOverlayText.visible = visible;
            DateOverlayText.visible = visible;
            ValuesOverlayImage.visible = visible;
            RectanglesOverlayImage.visible = visible;
            MinUnitText.visible = visible;
            MaxUnitText.visible = visible;
        }
    }
}
