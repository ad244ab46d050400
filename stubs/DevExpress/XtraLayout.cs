// Stand-in for DevExpress.XtraLayout (DevExpress WinForms suite, not available here): a layout
// control that stacks its items top to bottom, each a label (the item's Text) beside or above its
// control, with the item's padding and spacing. Items keep the settings DevExpress offers as plain
// values. Only the members the callers use.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraLayout.Utils;

namespace DevExpress.XtraLayout.Utils
{
   /// <summary>Distances around an item; the constructor takes left, right, top, bottom.</summary>
   [TypeConverter(typeof(ExpandableObjectConverter))]
   public struct Padding
   {
      public Padding(int all) : this(all, all, all, all)
      {
      }

      public Padding(int left, int right, int top, int bottom) : this()
      {
         Left = left;
         Right = right;
         Top = top;
         Bottom = bottom;
      }

      public int Left { get; set; }
      public int Right { get; set; }
      public int Top { get; set; }
      public int Bottom { get; set; }

      public override string ToString()
      {
         return Left + ", " + Right + ", " + Top + ", " + Bottom;
      }
   }

   public enum LayoutVisibility
   {
      Always,
      Never,
      OnlyInCustomization,
      OnlyInRuntime
   }
}

namespace DevExpress.XtraLayout
{
   public enum TextAlignModeItem
   {
      UseParentOptions,
      AutoSize,
      CustomSize
   }

   public enum SizeConstraintsType
   {
      Default,
      SupportHorzAlignment,
      Custom
   }

   public interface ILayoutControl
   {
      BaseLayoutItem CreateLayoutItem(LayoutGroup parent);
   }

   public class BaseLayoutItem : Component
   {
      private Rectangle _bounds;
      private string _text = "";
      private bool _textVisible = true;
      private LayoutVisibility _visibility = LayoutVisibility.Always;
      private Utils.Padding _padding = new Utils.Padding(5);
      private Utils.Padding _spacing;
      private Locations _textLocation = Locations.Default;
      private Size _textSize;
      private int _textToControlDistance = 5;

      public BaseLayoutItem()
      {
         Name = "";
         ParentName = "";
         CustomizationFormText = "";
         ActualItemVisibility = true;
         AllowHide = true;
         AllowHotTrack = true;
         ShowInCustomizationForm = true;
         ImageIndex = -1;
         ImageAlignment = ContentAlignment.MiddleLeft;
         ImageToTextDistance = 5;
      }

      public string Name { get; set; }

      public string Text
      {
         get { return _text; }
         set { _text = value ?? ""; Changed(); }
      }

      [DefaultValue(null)]
      public object Tag { get; set; }

      public ILayoutControl Owner { get; set; }

      public LayoutGroup Parent { get; set; }

      [DefaultValue("")]
      public string ParentName { get; set; }

      [DefaultValue("")]
      public string CustomizationFormText { get; set; }

      [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
      public bool ActualItemVisibility { get; set; }

      [DefaultValue(true)]
      public bool AllowHide { get; set; }

      [DefaultValue(true)]
      public bool AllowHotTrack { get; set; }

      [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
      public bool Selected { get; set; }

      [DefaultValue(true)]
      public bool ShowInCustomizationForm { get; set; }

      [DefaultValue(null)]
      public Image Image { get; set; }

      [DefaultValue(ContentAlignment.MiddleLeft)]
      public ContentAlignment ImageAlignment { get; set; }

      [DefaultValue(-1)]
      public int ImageIndex { get; set; }

      [DefaultValue(5)]
      public int ImageToTextDistance { get; set; }

      [DefaultValue(LayoutVisibility.Always)]
      public LayoutVisibility Visibility
      {
         get { return _visibility; }
         set { _visibility = value; Changed(); }
      }

      [DefaultValue(true)]
      public bool TextVisible
      {
         get { return _textVisible; }
         set { _textVisible = value; Changed(); }
      }

      [DefaultValue(Locations.Default)]
      public Locations TextLocation
      {
         get { return _textLocation; }
         set { _textLocation = value; Changed(); }
      }

      /// <summary>Label size; with TextAlignMode CustomSize its width is the label width.</summary>
      [DefaultValue(typeof(Size), "0, 0")]
      public Size TextSize
      {
         get { return _textSize; }
         set { _textSize = value; Changed(); }
      }

      [DefaultValue(5)]
      public int TextToControlDistance
      {
         get { return _textToControlDistance; }
         set { _textToControlDistance = value; Changed(); }
      }

      public Utils.Padding Padding
      {
         get { return _padding; }
         set { _padding = value; Changed(); }
      }

      public Utils.Padding Spacing
      {
         get { return _spacing; }
         set { _spacing = value; Changed(); }
      }

      [DefaultValue(typeof(Size), "0, 0")]
      public Size MinSize { get; set; }

      [DefaultValue(typeof(Size), "0, 0")]
      public Size MaxSize { get; set; }

      public Point Location
      {
         get { return _bounds.Location; }
         set { _bounds.Location = value; }
      }

      /// <summary>A height of 0 lets the item take its control's height.</summary>
      public Size Size
      {
         get { return _bounds.Size; }
         set { _bounds.Size = value; Changed(); }
      }

      public int X
      {
         get { return _bounds.X; }
         set { _bounds.X = value; }
      }

      public int Y
      {
         get { return _bounds.Y; }
         set { _bounds.Y = value; }
      }

      public int Width
      {
         get { return _bounds.Width; }
         set { _bounds.Width = value; }
      }

      public int Height
      {
         get { return _bounds.Height; }
         set { _bounds.Height = value; Changed(); }
      }

      internal Rectangle TextBounds { get; set; }

      internal void SetBoundsCore(Rectangle bounds)
      {
         _bounds = new Rectangle(bounds.Location, new Size(bounds.Width, _bounds.Height));
      }

      protected void Changed()
      {
         Control owner = Owner as Control;
         if (owner != null)
         {
            owner.PerformLayout();
            owner.Invalidate();
         }
      }
   }

   public class LayoutControlItem : BaseLayoutItem
   {
      private Control _control;

      public LayoutControlItem()
      {
         ControlAlignment = ContentAlignment.MiddleLeft;
         FillControlToClientArea = true;
         TrimClientAreaToControl = true;
      }

      /// <summary>
      /// The control is placed on the owning layout control; the item takes the control's height
      /// plus its padding.
      /// </summary>
      [DefaultValue(null)]
      public virtual Control Control
      {
         get { return _control; }
         set
         {
            Control owner = Owner as Control;
            if (_control != null && owner != null)
               owner.Controls.Remove(_control);
            _control = value;
            if (value != null)
            {
               if (owner != null)
                  owner.Controls.Add(value);
               ControlMinSize = value.MinimumSize;
               Height = value.Height + Padding.Top + Padding.Bottom;
            }
            Changed();
         }
      }

      [DefaultValue(ContentAlignment.MiddleLeft)]
      public ContentAlignment ControlAlignment { get; set; }

      [DefaultValue(typeof(Size), "0, 0")]
      public Size ControlMinSize { get; set; }

      [DefaultValue(typeof(Size), "0, 0")]
      public Size ControlMaxSize { get; set; }

      [DefaultValue(true)]
      public bool FillControlToClientArea { get; set; }

      [DefaultValue(true)]
      public bool TrimClientAreaToControl { get; set; }

      [DefaultValue(SizeConstraintsType.Default)]
      public SizeConstraintsType SizeConstraintsType { get; set; }

      [DefaultValue(TextAlignModeItem.UseParentOptions)]
      public TextAlignModeItem TextAlignMode { get; set; }
   }

   public class LayoutGroup : BaseLayoutItem
   {
      private readonly List<BaseLayoutItem> _items = new List<BaseLayoutItem>();

      public List<BaseLayoutItem> Items
      {
         get { return _items; }
      }

      /// <summary>Adds an item made by the owner's CreateLayoutItem, with the text and control given.</summary>
      public LayoutControlItem AddItem(string text, Control control)
      {
         LayoutControlItem item = (LayoutControlItem)Owner.CreateLayoutItem(this);
         item.Text = text;
         item.Control = control;
         _items.Add(item);
         Changed();
         return item;
      }
   }

   public class LayoutControlGroup : LayoutGroup
   {
   }

   public class LayoutControl : ContainerControl, ILayoutControl
   {
      private readonly LayoutControlGroup _root;
      private int _itemCount;

      public LayoutControl()
      {
         _root = new LayoutControlGroup();
         _root.Name = "Root";
         _root.Owner = this;
         SetStyle(ControlStyles.ResizeRedraw | ControlStyles.OptimizedDoubleBuffer, true);
      }

      public LayoutControlGroup Root
      {
         get { return _root; }
      }

      public virtual BaseLayoutItem CreateLayoutItem(LayoutGroup parent)
      {
         LayoutControlItem item = new LayoutControlItem();
         item.Name = "layoutControlItem" + (++_itemCount);
         item.Owner = this;
         item.Parent = parent;
         item.ParentName = parent == null ? "" : parent.Name;
         return item;
      }

      /// <summary>Items top to bottom; labels left of the controls share the widest label width.</summary>
      protected override void OnLayout(LayoutEventArgs e)
      {
         base.OnLayout(e);
         // Every label beside its control gets the widest label width, whatever the item's
         // TextAlignMode. In DevExpress an AutoSize item sizes its label to its own text and a
         // CustomSize item takes exactly its TextSize width; in this stub both only enter the
         // shared maximum. For example, labels 40 and 70 wide plus a CustomSize of 50 all end up
         // 70 wide.
         int labelWidth = 0;
         foreach (LayoutControlItem item in VisibleItems())
            if (item.TextVisible && item.TextLocation != Locations.Top)
               labelWidth = Math.Max(labelWidth, item.TextAlignMode == TextAlignModeItem.CustomSize && item.TextSize.Width > 0
                  ? item.TextSize.Width : TextRenderer.MeasureText(item.Text, Font).Width);
         int y = 4;
         int width = ClientSize.Width - 8;
         foreach (LayoutControlItem item in VisibleItems())
         {
            Utils.Padding p = item.Padding;
            int textHeight = Font.Height;
            bool textTop = item.TextVisible && item.TextLocation == Locations.Top;
            int controlHeight = item.Height > 0 ? item.Height - p.Top - p.Bottom - (textTop ? textHeight + 2 : 0) : item.Control.Height;
            int height = item.Height > 0 ? item.Height : controlHeight + p.Top + p.Bottom + (textTop ? textHeight + 2 : 0);
            y += item.Spacing.Top;
            item.SetBoundsCore(new Rectangle(4, y, width, 0));
            Rectangle client = new Rectangle(4 + p.Left, y + p.Top, width - p.Left - p.Right, height - p.Top - p.Bottom);
            if (!item.TextVisible)
            {
               item.TextBounds = Rectangle.Empty;
               item.Control.Bounds = new Rectangle(client.X, client.Y, client.Width, controlHeight);
            }
            else if (textTop)
            {
               item.TextBounds = new Rectangle(client.X, client.Y, client.Width, textHeight);
               item.Control.Bounds = new Rectangle(client.X, client.Y + textHeight + 2, client.Width, controlHeight);
            }
            else
            {
               item.TextBounds = new Rectangle(client.X, client.Y, labelWidth, Math.Min(controlHeight, Math.Max(textHeight, 20)));
               int x = client.X + labelWidth + item.TextToControlDistance;
               item.Control.Bounds = new Rectangle(x, client.Y, client.Right - x, controlHeight);
            }
            item.Control.Visible = true;
            y += height + item.Spacing.Bottom;
         }
         foreach (BaseLayoutItem b in _root.Items)
         {
            LayoutControlItem item = b as LayoutControlItem;
            if (item != null && item.Control != null && item.Visibility == Utils.LayoutVisibility.Never)
               item.Control.Visible = false;
         }
      }

      private IEnumerable<LayoutControlItem> VisibleItems()
      {
         // Only the root's direct LayoutControlItems that have a control are laid out and painted
         // here. Items inside nested groups get no place, unlike DevExpress, which arranges the
         // whole item tree.
         foreach (BaseLayoutItem b in _root.Items)
         {
            LayoutControlItem item = b as LayoutControlItem;
            // Only Never hides an item in this stub, so OnlyInCustomization items still show at
            // runtime. DevExpress shows those items only while the layout is being customized.
            if (item != null && item.Control != null && item.Visibility != Utils.LayoutVisibility.Never)
               yield return item;
         }
      }

      /// <summary>Draws the item labels.</summary>
      protected override void OnPaint(PaintEventArgs e)
      {
         base.OnPaint(e);
         foreach (LayoutControlItem item in VisibleItems())
            if (!item.TextBounds.IsEmpty)
               TextRenderer.DrawText(e.Graphics, item.Text, Font, item.TextBounds, ForeColor, TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
      }
   }
}
