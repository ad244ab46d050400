/*
 * Tree node labelled with its certificate's ToString text that keeps the certificate, so code
 * handling the tree can read it back through the Certificate property.
 */
using System.Windows.Forms;
using AlleLio.Cryptography;

namespace AlleLio.Cryptography.Controls
{
	public class CertificateTreeNode : System.Windows.Forms.TreeNode
	{
		private Certificate i_Certificate;

		public CertificateTreeNode(Certificate certificate)
			:
			base(certificate.ToString())
		{
			i_Certificate = certificate;
		}

		public CertificateTreeNode(Certificate certificate, TreeNode node)
			: base(certificate.ToString())
		{
			i_Certificate = certificate;
			// A null node is skipped, leaving this node with no children.
			if (node != null)
			{
				this.Nodes.Add(node);
			}
		}

		public Certificate Certificate
		{
			get { return i_Certificate; }
		}
	}
}
