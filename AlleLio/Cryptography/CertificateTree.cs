/*
 * Holds certificates as a tree of nodes. Each node stores one certificate, its children, and a
 * link to the top node of the whole tree. Nodes created through Add share the parent's top-node
 * link, so InRootTree can search the entire tree from any node.
 */
using System;
using System.Collections;

namespace AlleLio.Cryptography
{
	public class CertificateTree
	{
		public CertificateTree(Certificate certificate)
		{
			i_Certificate = certificate;
			// The top node's root link points to itself; child nodes inherit this reference in
			// Add.
			i_Root = this;
		}

		public CertificateTree(CertificateTree root, Certificate certificate)
		{
			i_Certificate = certificate;
			i_Root = root;
		}

		/// <summary>
		/// Depth-first search through descendants only, using Certificate.Equals. The certificate
		/// held by this node itself is never matched.
		/// </summary>
		public bool InTree(Certificate certificate)
		{
			foreach(CertificateTree child in i_ChildCerts)
			{
				if(child.Certificate.Equals(certificate))
					return true;
				if(child.ChildCount > 0 && child.InTree(certificate))
					return true;
			}
			return false;
		}

		public bool InRootTree(Certificate certificate)
		{
			return i_Root.InTree(certificate);
		}

		public void Add(Certificate certificate)
		{
			i_ChildCerts.Add(new CertificateTree(i_Root, certificate));
		}

		public int ChildCount
		{
			get 
			{
				return this.i_ChildCerts.Count;
			}
		}

		/// <summary>
		/// Returns a new array on each call, so changing it leaves the tree unchanged.
		/// </summary>
		public CertificateTree[] Childs
		{
			get 
			{
				return i_ChildCerts.ToArray(typeof(CertificateTree)) as CertificateTree[];
			}
		}


		public Certificate Certificate
		{
			get { return this.i_Certificate; }
			set { this.i_Certificate = value; }
		}
		private Certificate i_Certificate;

		public CertificateTree Root
		{
			get { return this.i_Root; }
			set { this.i_Root = value; }
		}
		private CertificateTree i_Root;

		private ArrayList i_ChildCerts = new ArrayList();
	}
}
