using System.Windows.Forms;
using DevExpress.XtraLayout;
using HMG.Core.Diagnostics.LoggingV4;

namespace Tallatix.DevXPress.CustomControls
{
    /// <summary>
    /// SimpleLayoutControl with customized CreateLayoutItem method
    /// </summary>
    public class SimpleLayoutControl : LayoutControl
    {
        /// <summary>
        /// Holds only the most recently created item; each call to CreateLayoutItem overwrites it.
        /// </summary>
        private SimpleLayoutControlItem customLayoutControlItem;

        public SimpleLayoutControl()
        {
            // constructor
        }

        /// <summary>
        /// Creates a SimpleLayoutControlItem based on the item created by the base class
        /// </summary>
        public override BaseLayoutItem CreateLayoutItem(LayoutGroup parent)
        {
            // The base still builds the real item; the wrapper copies its non-default settings
            // when it is assigned as the template. If the base result is not a LayoutControlItem,
            // the cast gives null and the setter ignores it.
            customLayoutControlItem = new SimpleLayoutControlItem();
            customLayoutControlItem.CurrentLayoutControlItem = base.CreateLayoutItem(parent) as LayoutControlItem;
            return customLayoutControlItem;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // Only NullReferenceException is logged and absorbed, so that frame is skipped; any
            // other exception still propagates.
            try
            {
                base.OnPaint(e);
            }
            catch (System.NullReferenceException nex)
            {
                // Catch random exceptions
                LogManager.GetCurrentClassLogger().Log(LogLevel.Error, Category.Generic, nex, "Random occuring exception in SimpleDataLayoutControl.OnPaint()");
            }
        }
    }
}
