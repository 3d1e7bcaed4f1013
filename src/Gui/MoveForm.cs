/*
 * Form the user can drag. A mouse press stores the pointer position, and each drag moves the form
 * by the pointer's offset from that position, then refreshes state and the manager's layout.
 */
using Geom2d;
using Graphics;
using UnityEngine;

namespace Gui
{
	public class MoveForm : Form
	{
	public new const string TypeName = "MoveForm";
	protected Geom2d.Vector mFormDragAnchor = new global::Geom2d.Vector();

	public MoveForm() 
	{
		if (GetType() == typeof(MoveForm)) Reset();
	}

	public override string GetTypeName() { return TypeName; }
	
	public override Widget Copy(Widget theWidget)
	{
		base.Copy(theWidget);
		
		MoveForm a = theWidget as MoveForm;
		if(a != null)
		{
		}
		
		return this;
	}	

	public override Widget Clone() { return new MoveForm().Copy(this); }
	
	public override void MouseButtonDown(KeyCode theKey, Geom2d.Vector thePos)
	{
		base.MouseButtonDown(theKey, thePos);
		
		mFormDragAnchor.Copy(thePos);
	}
	
	public override void MouseDrag(Geom2d.Vector thePos)
	{
		base.MouseDrag(thePos);
		
		// The anchor isn't updated during the drag, so the offset is always measured from the
		// press point.
		Position = Position + thePos - mFormDragAnchor;
		
		UpdateState();
		Manager.Singleton.InvalidateLayout();
	}
}
}
