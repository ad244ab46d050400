/*
 * List view row that carries any context object beside its column texts, readable and replaceable
 * through Context.
 */
using System.Windows.Forms;

namespace AlleLio.Cryptography.Controls
{
	public class XiListViewItem : ListViewItem
	{
		private object i_Context;

		public XiListViewItem(string[] values, object context)
			:
			base(values)
		{
			i_Context = context;
		}

		public object Context
		{
			get { return i_Context; }
			set { i_Context = value; }
		}
	}
}
