namespace LORRAVIA
{
    /// <summary>
    /// A row of a property overlay table: one property, kept by its ID and name so the row can be
    /// matched again when the property object itself is gone.
    /// </summary>
    public class PropertyOverlayTableRowSettings : OverlayTableRowSettings
    {
        private PropertyData _propData;

        public PropertyOverlayTableRowSettings(PropertyData propData, bool enabled) : base(propData?.Name, enabled)
        {
            _propData = propData;
            ID = propData?.ID;
        }

        /// <summary>
        /// The ID of the row's property.
        /// </summary>
        public string ID { get; set; }

        /// <summary>
        /// Whether the row is shown (the same as IsVisible).
        /// </summary>
        public bool Enabled
        {
            get { return IsVisible; }
            set { IsVisible = value; }
        }

        /// <summary>
        /// Whether the row still holds its property.
        /// </summary>
        public bool propDataExists()
        {
            return _propData != null;
        }

        /// <summary>
        /// Whether the row is the row of the property: the property it holds, or one with the
        /// same ID.
        /// </summary>
        public bool isPropDataSame(PropertyData propData)
        {
            if (_propData == null || propData == null)
            {
                return false;
            }
            return ReferenceEquals(_propData, propData) || _propData.ID == propData.ID;
        }

        /// <summary>
        /// Where the property stands in the project's property lists; rows without a property sort
        /// last.
        /// </summary>
        public int getPropDataViewOrder()
        {
            return _propData?.ViewOrder ?? int.MaxValue;
        }
    }
}
