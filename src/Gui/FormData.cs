/*
 * Pairs a form with whether it is modal and a tool form; Reset clears all three, and the
 * constructor resets before assigning.
 */
using System;

using Geom2d;
using Graphics;

namespace Gui
{
	public class FormData
	{
		public FormData( Form theForm, Boolean theModal, Boolean theTool )
		{
			Reset();
			Form	= theForm;
			Modal	= theModal;
			Tool	= theTool;
		}

		public Form	Form		{ get; private set; }
		public Boolean		Modal		{ get; private set; }
		public Boolean		Tool		{ get; private set; }
		
		public void	Reset()
		{
			Form	= null;
			Modal	= false;
			Tool	= false;
		}
	}
}
