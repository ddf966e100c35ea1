/*
 * Describes one row of grid items with an optional Inventory header and a column count. Only
 * IsSelected raises change notification.
 */
using System.Collections.Generic;

namespace Fenmetor.BribeTec.Common.Data
{
    public class RowGridItem : ObservableObject
    {
        #region Public Properties

        public IEnumerable<GridItem> GridItems { set; get; }

        public Inventory HeaderObject { get; set; }

        public bool IncludeHeader { get; set; }

        public int ColumnsCount { get; set; }

        /// <summary>
        /// Defaults to true. IsSelected does not consult it, so any check belongs to the caller.
        /// </summary>
        public bool CanBeSelected { set; get; } = true;

        private bool _isSelected;
        public bool IsSelected
        {
            get { return _isSelected; }

            set 
            { 
                SetProperty(ref _isSelected, value); 
            }
        }

        #endregion Public Properties

        #region Constructor

        public RowGridItem()
        {
        }

        #endregion Constructor
    }
}
