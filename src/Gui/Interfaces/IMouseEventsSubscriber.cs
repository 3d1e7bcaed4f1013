using KeyCode = UnityEngine.KeyCode;
using Geom2d;

namespace Gui.Interfaces
{
	/// <summary>
	/// Represents delegate of mouse event subscriber
	/// </summary>
	public delegate void MouseListener(IMouseEventsSubscriber theWidget, MouseEvent theEvent, object theParam);

	/// <summary>
	/// Types of mouse events
	/// </summary>
	public enum MouseEvent
	{
		/// <summary>
		/// Mouse button down event
		/// </summary>
		MouseDown,
		/// <summary>
		/// Mouse button up event
		/// </summary>
		MouseUp,
		/// <summary>
		/// Mouse click
		/// </summary>
		Click,
	}

	/// <summary>
	/// Interface of objects that subscribe for mouse events
	/// </summary>
	public interface IMouseEventsSubscriber
	{
		/// <summary>
		/// Mouse event subscriber
		/// </summary>
		MouseListener Listener { get; set; }

		/// <summary>
		/// Process mouse button down event
		/// </summary>
		/// <param name="theKey">Key was pressed</param>
		/// <param name="theWorldPos">Mouse position in world space</param>
		void MouseButtonDown(KeyCode theKey, Vector theWorldPos);

		/// <summary>
		/// Process mouse button up event
		/// </summary>
		/// <param name="theKey">Key was released</param>
		/// <param name="theWorldPos">Mouse position in world space</param>
		void MouseButtonUp(KeyCode theKey, Vector theWorldPos);

		/// <summary>
		/// Process mouse "click" event
		/// </summary>
		/// <param name="theKey">Key was clicked</param>
		/// <param name="theWorldPos">Mouse position in world space</param>
		/// <param name="theClickCount">Ordinal of the click in the session</param>
		void MouseButtonClick(KeyCode theKey, Vector theWorldPos, int theClickCount);
	}
}
