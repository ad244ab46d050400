// Stand-in for small DevExpress utility types (DevExpress WinForms suite, not available here):
// DevExpress.Utils (appearance, text locations), Utils.Drawing (graphics cache), Utils.Paint,
// Utils.Menu, LookAndFeel and XtraBars (menu manager). Only the members the callers use.
using System;
using System.Collections.Generic;
using System.Drawing;

namespace DevExpress.Utils
{
   /// <summary>Colours of one painted element.</summary>
   public class AppearanceObject
   {
      public Color BackColor { get; set; }
      public Color ForeColor { get; set; }

      public Pen GetBackPen(Drawing.GraphicsCache cache)
      {
         return cache.GetPen(BackColor);
      }
   }

   public enum Locations
   {
      Default,
      Left,
      Top,
      Right,
      Bottom
   }
}

namespace DevExpress.Utils.Drawing
{
   /// <summary>A Graphics with cached pens and brushes.</summary>
   public class GraphicsCache : IDisposable
   {
      private readonly Dictionary<Color, Pen> _pens = new Dictionary<Color, Pen>();
      private readonly Dictionary<Color, SolidBrush> _brushes = new Dictionary<Color, SolidBrush>();

      public GraphicsCache(Graphics graphics)
      {
         Graphics = graphics;
      }

      public Graphics Graphics { get; private set; }

      public Pen GetPen(Color color)
      {
         Pen pen;
         if (!_pens.TryGetValue(color, out pen))
            _pens[color] = pen = new Pen(color);
         return pen;
      }

      public Brush GetSolidBrush(Color color)
      {
         SolidBrush brush;
         if (!_brushes.TryGetValue(color, out brush))
            _brushes[color] = brush = new SolidBrush(color);
         return brush;
      }

      public void Dispose()
      {
         foreach (Pen p in _pens.Values) p.Dispose();
         foreach (SolidBrush b in _brushes.Values) b.Dispose();
         _pens.Clear();
         _brushes.Clear();
      }
   }
}

namespace DevExpress.Utils.Paint
{
   public class XPaint
   {
      public virtual void DrawLine(Graphics g, Pen pen, Point p1, Point p2)
      {
         g.DrawLine(pen, p1, p2);
      }
   }
}

namespace DevExpress.Utils.Menu
{
   public interface IDXMenuManager
   {
      void DisposeManager();
   }
}

namespace DevExpress.LookAndFeel
{
   /// <summary>Skin settings of a control; the stand-in draws with the system colours.</summary>
   public class UserLookAndFeel
   {
   }
}

namespace DevExpress.XtraBars
{
   /// <summary>Menu manager of a form; holds nothing the stand-in draws.</summary>
   public class BarManager : System.ComponentModel.Component, Utils.Menu.IDXMenuManager
   {
      public void DisposeManager()
      {
         Dispose();
      }
   }
}

namespace DevExpress.XtraBars.Docking2010
{
   /// <summary>Present only so that the namespace the callers import exists.</summary>
   internal sealed class DocumentManager
   {
   }
}
