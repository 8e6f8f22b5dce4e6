/*
 * A tree control that places top-level rows in a StackLayout and keeps the list of selected rows.
 * Selected rows get BaseControl.BorderTaskCardColor and deselected rows get white. In
 * single-select mode TryAddSelected replaces the selection, and otherwise it toggles it.
 * SelectTree walks down from the roots, expanding and selecting each matching row.
 */
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
namespace BraroZo.Controls
{
    public class ClassifTreeView : ContentView
	{
		public List<ClassifTreeNode> Nodes { get;  }
		
		/// <summary>
		/// Raised after every TryAddSelected call, even in single-select mode when a row that is
		/// already selected changes nothing.
		/// </summary>
		public event System.EventHandler SelectNode;

		public void OnSelectNode(ClassifTreeNode e)
		{
			var eventArgs = new EventArgs<ClassifTreeNode>(e);
			SelectNode?.Invoke(this, eventArgs);
		}

		bool _isOneSelect;
		public bool IsOneSelect
		{
			get { return _isOneSelect; }
			set { _isOneSelect = value; }
		}

		List<ClassifTreeNode> _selectedNodes;
		public List<ClassifTreeNode> SelectedNodes
		{
			get
			{
				if (_selectedNodes == null)
					_selectedNodes = new List<ClassifTreeNode>();
				return _selectedNodes;
			}
		}

		public void TryAddSelected(ClassifTreeNode selectedNode)
		{
			if (IsOneSelect)
			{
				if (!SelectedNodes.Contains(selectedNode))
				{
					// Resets every earlier selection to white, so the list ends up holding just
					// this row.
					while (SelectedNodes.Count > 0)
					{
						var item = SelectedNodes[0];
						item.SetBackColor(Color.White);
						SelectedNodes.Remove(item);
					}
					selectedNode.SetBackColor(BaseControl.BorderTaskCardColor);
					SelectedNodes.Add(selectedNode);
				}
			}
			else
			{
				// In multi-select mode, tapping a selected row deselects it.
				if (SelectedNodes.Contains(selectedNode))
				{
					selectedNode.SetBackColor(Color.White);
					SelectedNodes.Remove(selectedNode);
				}
				else
				{
					selectedNode.SetBackColor(BaseControl.BorderTaskCardColor);
					SelectedNodes.Add(selectedNode);
				}
			}
			OnSelectNode(selectedNode);
		}

		public void RemoveSelectedNode(ClassifierTreeNode selectedNode)
		{
			// Matches by ID because row objects are rebuilt on expand. With no match, itemSelected
			// is null, Contains returns false and nothing changes.
			var itemSelected = SelectedNodes.SingleOrDefault(x => x.Node.ID == selectedNode.ID);
			// ReSharper disable once PossibleUnintendedLinearSearchInSet
			if (SelectedNodes.Contains(itemSelected))
			{
				itemSelected.SetBackColor(Color.White);
				SelectedNodes.Remove(itemSelected);
			}
		}

		public ClassifTreeView()
		{
			_selectedNodes = new List<ClassifTreeNode>();
			_stackLayout = new StackLayout();
			_stackLayout.HorizontalOptions = LayoutOptions.FillAndExpand;
			_stackLayout.VerticalOptions = LayoutOptions.FillAndExpand;
			_stackLayout.Padding = new Thickness(4);
			_stackLayout.BackgroundColor = Color.White;
			Nodes = new List<ClassifTreeNode>();
			// ReSharper disable once VirtualMemberCallInConstructor
			Content = _stackLayout;
		}

		StackLayout _stackLayout;
		public void AddNode(ClassifTreeNode node)
		{
			Nodes.Add(node);
			_stackLayout.Children.Add(node);
		}

		public void SelectTree(string treeNode)
		{
			// Wraps the string in a ClassifierTreeNode with ID 0 so its IsSubtree test can be run
			// against each row's node.
			var node = new ClassifierTreeNode(0,string.Empty, treeNode);
			if (Nodes != null && Nodes.Count > 0)
			{
				foreach (var childNode in Nodes)
				{
					if (node.IsSubtree(childNode.Node))
					{
						childNode.Expand();
						// A node already selected stays so; in multi-select mode a tap would toggle it off.
						if (IsOneSelect || !SelectedNodes.Contains(childNode))
							TryAddSelected(childNode);
						FindInNodes(node, childNode);
						// Follows only the first root that matches.
						break;
					}
				}
			}
		}

		/// <summary>
		/// Expands each matching row before recursing, so its child rows exist for the next
		/// GetNodes call. Returns the deepest match, or nodeParent when no child matches.
		/// </summary>
		ClassifTreeNode FindInNodes(ClassifierTreeNode findNode, ClassifTreeNode nodeParent)
		{
			foreach (var item in nodeParent.GetNodes())
			{
				if (findNode.IsSubtree(item.Node))
				{
					item.Expand();
					// In single-select mode each deeper match replaces the one before, so only the
					// deepest matching row stays selected.
					if (IsOneSelect || !SelectedNodes.Contains(item))
						TryAddSelected(item);
					return FindInNodes(findNode, item);
				}
			}
			return nodeParent;
		}
	}
}
