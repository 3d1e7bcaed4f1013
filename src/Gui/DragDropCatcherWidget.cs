/*
 * Passes drag-and-drop notifications on to its children. A drop goes only to the first child, in
 * child-list order, whose AllowDrop is true. A cancel goes to every child.
 */
using Common;
using UnityEngine;

namespace Gui
{
	internal class DragDropCatcherWidget : Widget, IDragDropElement
	{
		public const string TypeName = "dragDropCatcher";

		public DragDropCatcherWidget()
		{
			if ( GetType() == typeof(DragDropCatcherWidget))
			{
				Reset();
			}
		}
		
		public override string GetTypeName() {
			return TypeName;
		}

	    public bool AllowDrop { get; set; }

	    public void OnDragDrop(object theData)
		{
			for(var linkedListNode = FirstChild; linkedListNode != null; linkedListNode = linkedListNode.Next)
			{
				var element = linkedListNode.Value as IDragDropElement;
				if(element.AllowDrop)
				{
					element.OnDragDrop(theData);
					// Stopping here keeps one drop from reaching more than one child.
					break;
				}
			}
		}

		public void OnDragCancel(object theData)
		{
			for(var linkedListNode = FirstChild; linkedListNode != null; linkedListNode = linkedListNode.Next)
			{
				var element = linkedListNode.Value as IDragDropElement;
				element.OnDragCancel(theData);
			}
		}
	};
}
