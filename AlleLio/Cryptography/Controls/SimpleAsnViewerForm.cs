/*
 * Displays a TLV node as a fully expanded tree in a window-filling TreeView, with the caller's
 * caption as the title.
 */
namespace AlleLio.Cryptography.Controls
{
	using System.ComponentModel;
	using System.Windows.Forms;
	
   /// <summary>
   /// Eine SimpleAsnViewerForm
   /// </summary>
	public class SimpleAsnViewerForm : Form
	{
		private System.Windows.Forms.TreeView i_TreeView;
      private Container components = null;

      /// <summary>
      /// Chains to the parameterless constructor first, so the tree view exists before the node's
      /// representation is added; a null node throws NullReferenceException.
      /// </summary>
      public SimpleAsnViewerForm(TLVNode node, string caption) : this()
      {
         Text = caption;
         i_TreeView.Nodes.Add(node.RepresentationTreeNode);
         // Expands every level so the whole structure is visible at once.
         i_TreeView.ExpandAll();
      }

      /// <summary>
      /// Public Constructor
      /// </summary>
		public SimpleAsnViewerForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null)
               {
					components.Dispose();
               }
			}
			base.Dispose( disposing );
		}

	   #region Windows Form Designer generated code
      /// <summary>
      /// Required method for Designer support - do not modify
      /// the contents of this method with the code editor.
      /// </summary>
      private void InitializeComponent()
		{
         System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(SimpleAsnViewerForm));
         this.i_TreeView = new System.Windows.Forms.TreeView();
         this.SuspendLayout();
         // 
         // i_TreeView
         // 
         this.i_TreeView.Dock = System.Windows.Forms.DockStyle.Fill;
         this.i_TreeView.ImageIndex = -1;
         this.i_TreeView.Location = new System.Drawing.Point(0, 0);
         this.i_TreeView.Name = "i_TreeView";
         this.i_TreeView.SelectedImageIndex = -1;
         this.i_TreeView.Size = new System.Drawing.Size(492, 666);
         this.i_TreeView.TabIndex = 0;
         // 
         // SimpleAsnViewerForm
         // 
         this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
         this.BackColor = System.Drawing.SystemColors.ControlLightLight;
         this.ClientSize = new System.Drawing.Size(492, 666);
         this.Controls.Add(this.i_TreeView);
         this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
         this.Name = "SimpleAsnViewerForm";
         this.Text = "Informationen nach ASN.1";
         this.ResumeLayout(false);

		}
      #endregion
   }
}
