using System.Windows.Forms;

namespace AlleLio.Base
{
	/// <summary>
	/// Ein Baumknoten, der das dargestellte Objekt im Tag trägt.
	/// </summary>
	public class ObjectTreeNode : TreeNode
	{
		/// <summary>
		/// Konstruktor.
		/// </summary>
		/// <param name="text">Der angezeigte Text.</param>
		/// <param name="tag">Das dargestellte Objekt.</param>
		public ObjectTreeNode(string text, object tag) : base(text)
		{
			Tag = tag;
		}

		/// <summary>
		/// Konstruktor.
		/// </summary>
		/// <param name="text">Der angezeigte Text.</param>
		/// <param name="children">Die Unterknoten.</param>
		/// <param name="tag">Das dargestellte Objekt.</param>
		public ObjectTreeNode(string text, ObjectTreeNode[] children, object tag) : base(text, children)
		{
			Tag = tag;
		}
	}
}
