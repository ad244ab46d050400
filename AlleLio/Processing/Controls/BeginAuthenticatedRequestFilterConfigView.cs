/*
 * Shows a BeginAuthenticatedRequestFilterConfig in a property grid that fills the control. The
 * grid edits the object it is given, so changes land directly in the caller's config instance with
 * no separate apply step.
 */
using System.Windows.Forms;
using AlleLio.Base;
using AlleLio.Processing;

namespace AlleLio.Processing.Controls
{
	/// <summary>
	/// Editor view of a BeginAuthenticatedRequestFilterConfig: its settings in a property grid.
	/// </summary>
	public class BeginAuthenticatedRequestFilterConfigView : UserControl, IView
	{
		private PropertyGrid i_PropertyGrid;

		public BeginAuthenticatedRequestFilterConfigView(BeginAuthenticatedRequestFilterConfig config)
		{
			i_PropertyGrid = new PropertyGrid();
			i_PropertyGrid.Dock = DockStyle.Fill;
			i_PropertyGrid.ToolbarVisible = false;
			i_PropertyGrid.SelectedObject = config;
			this.Controls.Add(i_PropertyGrid);
			this.Name = "BeginAuthenticatedRequestFilterConfigView";
			this.Size = new System.Drawing.Size(400, 300);
		}
	}
}
