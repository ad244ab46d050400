/*
 * Shows a RouteAsAuthenticatedRequestFilterConfig in a property grid that fills the control. The
 * grid edits the object it is given, so changes go straight into the caller's config instance with
 * no separate apply step.
 */
using System.Windows.Forms;
using AlleLio.Base;
using AlleLio.Processing;

namespace AlleLio.Processing.Controls
{
	/// <summary>
	/// Editor view of a RouteAsAuthenticatedRequestFilterConfig: its settings in a property grid.
	/// </summary>
	public class RouteAsAuthenticatedRequestFilterConfigView : UserControl, IView
	{
		private PropertyGrid i_PropertyGrid;

		public RouteAsAuthenticatedRequestFilterConfigView(RouteAsAuthenticatedRequestFilterConfig config)
		{
			i_PropertyGrid = new PropertyGrid();
			i_PropertyGrid.Dock = DockStyle.Fill;
			i_PropertyGrid.ToolbarVisible = false;
			i_PropertyGrid.SelectedObject = config;
			this.Controls.Add(i_PropertyGrid);
			this.Name = "RouteAsAuthenticatedRequestFilterConfigView";
			this.Size = new System.Drawing.Size(400, 300);
		}
	}
}
