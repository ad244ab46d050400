using System;
using System.ComponentModel;
using DevExpress.Data;

namespace Tallatix.DevXPress.CustomControls
{
    /// <summary>
    /// Custom currency data controller.
    /// </summary>
    public class SimpleCurrencyDataController : CurrencyDataController
    {
        private bool _suppressDataErrorInfo;
        private EventHandler _bindingListChangingEnd;
        /// <summary>
        /// Gets or sets a value indicating whether the getting of data error information should be suppressed.
        /// </summary>
        public bool SuppressDataErrorInfo
        {
            get { return _suppressDataErrorInfo; }
            set { _suppressDataErrorInfo = value; }
        }

        /// <summary>
        /// Handler that is called when binding list changing has ended.
        /// </summary>
        public EventHandler BindingListChangingEnd
        {
            get { return _bindingListChangingEnd; }
            set { _bindingListChangingEnd = value; }
        }

        /// <summary>
        /// Raises the BindingListChangingEnd event.
        /// </summary>
        protected override void OnBindingListChangingEnd()
        {
            // A plain delegate property, not an event: assigning replaces any earlier handler, and
            // null means nothing is raised.
            if (BindingListChangingEnd != null)
            {
                BindingListChangingEnd(this, new EventArgs());
            }
        }

        /// <summary>
        /// Gets error information for the row at the specified index.
        /// </summary>
        /// <param name="controllerRow">The index of the row for which to get error information.</param>
        /// <returns>The error information for the specified row.</returns>
        protected override IDataErrorInfo GetRowErrorInfo(int controllerRow)
        {
            // While suppression is on, every row reports null error information, whatever the data
            // source holds; the base lookup runs only when it is off.
            if (_suppressDataErrorInfo)
            {
                return null;
            }
            return base.GetRowErrorInfo(controllerRow);
        }
    }
}
