/*
 * Shows a RouteAsSimpleRequestFilterConfig in a property grid that fills the control. Because the
 * grid edits the given object itself, every change lands directly in the caller's config with no
 * apply step.
 */
using System.Windows.Forms;
using AlleLio.Base;
using AlleLio.Processing.Configs;

namespace AlleLio.Processing.Controls
{
	/// <summary>
	/// Editor view of a RouteAsSimpleRequestFilterConfig: its settings in a property grid.
	/// </summary>
	public class RouteAsSimpleRequestFilterConfigView : UserControl, IView
	{
		private PropertyGrid i_PropertyGrid;

		public RouteAsSimpleRequestFilterConfigView(RouteAsSimpleRequestFilterConfig config)
		{
			i_PropertyGrid = new PropertyGrid();
			i_PropertyGrid.Dock = DockStyle.Fill;
			i_PropertyGrid.ToolbarVisible = false;
			i_PropertyGrid.SelectedObject = config;
			this.Controls.Add(i_PropertyGrid);
			this.Name = "RouteAsSimpleRequestFilterConfigView";
			this.Size = new System.Drawing.Size(400, 300);
		}
	}
}
