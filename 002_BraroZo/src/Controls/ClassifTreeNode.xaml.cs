/*
 * Shows one ClassifierTreeNode as a tree row and builds its child rows only on demand: expanding
 * adds a ClassifTreeNode to ChildrenLayout for each data child, and collapsing clears them. Taps
 * on the row go to the owning ClassifTreeView, which handles selection. Each expand creates new
 * row objects, so a selection entry with a child's ID is moved onto the new row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BraroZo.Controls
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ClassifTreeNode : ContentView
	{
		ClassifTreeView _tree;
		bool _isExpanded;

		/// <summary>
		/// Lists only the child rows currently shown, so it is empty while the row is collapsed.
		/// </summary>
		public List<ClassifTreeNode> GetNodes()
		{
			var res = new List<ClassifTreeNode>();
			foreach (var child in ChildrenLayout.Children)
			{
				var node = child as ClassifTreeNode;
				if (node != null)
					res.Add(node);
			}
			return res;
		}
		public ClassifierTreeNode Node { get; }

		public ClassifTreeNode(ClassifTreeView tree, ClassifierTreeNode node)
		{
			_tree = tree;
			Node = node;
			_isExpanded = false;
			InitializeComponent();
			// Each level adds 32 more units of indent, because child rows sit inside their
			// parent's ChildrenLayout.
			ChildrenLayout.Margin = new Thickness(32, 0, 0, 0);
			// ReSharper disable once PossibleNullReferenceException
			TextNode.Text = node.Text;
			SetExpandImage(false);
		}

		void SetExpandImage(bool isExpand)
		{
			// The icon depends on whether the data node has children, not on whether child rows
			// have been built.
			if (Node.Nodes.Count > 0)
				if (isExpand)
					ExpanderImage.Source = "treeExpanded.png";
				else
					ExpanderImage.Source = "treeNotExpanded.png";
			else
				ExpanderImage.Source = "treeEmpty.png";
		}

		public void SetBackColor(Color color)
		{
			TextNode.BackgroundColor = color;
		}

		void OnImageClicked(object sender, EventArgs e)
		{
			ExpandOrConstrict();
		}

		void OnNodeClicked(object sender, EventArgs e)
		{
			try
			{
                if (sender != null)
					_tree.TryAddSelected(this);
			}
			catch (Exception ex)
			{
				// Reports selection errors instead of letting them escape the tap handler.
				Core.ErrorHandler.Report(ex);
			}
		}

		public void ExpandOrConstrict()
		{
			if (Node.Nodes.Count > 0)
			{
				if (_isExpanded)
					ChildrenLayout.Children.Clear();
				else
				{
					foreach (var child in Node.Nodes)
					{
						var childVisNode = new ClassifTreeNode(_tree, child);
						ChildrenLayout.Children.Add(childVisNode);
						// The old selected row object is gone after a collapse, so the match is
						// made by ID and TryAddSelected recolours the new row and raises
						// SelectNode.
						var itemSelected = _tree.SelectedNodes.SingleOrDefault(x => x.Node.ID == childVisNode.Node.ID);
						if (itemSelected != null)
						{
							_tree.SelectedNodes.Remove(itemSelected);
							_tree.TryAddSelected(childVisNode);
						}
					}
				}
				// Toggles only when there are children, so a leaf never counts as expanded.
				_isExpanded = !_isExpanded;
				SetExpandImage(_isExpanded);
			}
		}

		public void Expand()
		{
			if (!_isExpanded)
				ExpandOrConstrict();
		}
	}
}
