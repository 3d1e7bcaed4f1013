/*
 * Darkens the scene while the widget is visible. A static counter shared by every GrayingWidget
 * tracks how many of them are shown. Darkening sets the global "_Tone" shader color and the
 * particle materials to half brightness and updates the Grayed flags on forms and sibling widgets.
 * OnUpdateState reacts to changes in visibility, and OnRelease undoes any darkening that is still
 * active.
 */
using UnityEngine;
using System;

namespace Gui
{
	public class GrayingWidget : AnchorWidget
	{
		static int nSceneGrayPower = 0;

		public GrayingWidget()
		{
			if (GetType() == typeof(GrayingWidget))
			{
				Reset();
			}
		}

		public const string TypeName = "graying";

		bool bWasEnabled;

		public override string GetTypeName() { return TypeName; }

		public override Widget Copy(Widget theWidget)
		{
			base.Copy(theWidget);
			return this;
		}

		public override Widget Clone()
		{
			Widget aResult = new GrayingWidget();
			aResult.Copy(this);
			return aResult;
		}

		public override void OnUpdateState()
		{
			// bWasEnabled makes each change in visibility count only once, which keeps the shared
			// counter balanced.
			if (Visible && !bWasEnabled)
			{
				UpdateColor(true);
				bWasEnabled = true;
			}
			if (!Visible && bWasEnabled)
			{
				UpdateColor(false);
				bWasEnabled = false;
			}
			base.OnUpdateState();
		}

		public override void OnRelease()
		{
			if (bWasEnabled)
			{
				UpdateColor(false);
			}
			base.OnRelease();
		}

		private void UpdateColor(bool bMakeDark)
		{
			nSceneGrayPower += bMakeDark ? 1 : -1;
			// Tone is restored only when the last visible instance hides. With two shown the
			// counter is 2; one hiding leaves 1 and keeps half tone, and the second brings it to 0
			// and resets tone to 1.
			if (bMakeDark || (!bMakeDark && nSceneGrayPower == 0))
			{
				float anIncVal = bMakeDark ? 0.5f : 1.0f;
				Shader.SetGlobalColor("_Tone", new Color(anIncVal, anIncVal, anIncVal, 1.0f));
				ParticleRenderer[] aParticleRenderers = UnityEngine.Object.FindObjectsOfType(typeof(ParticleRenderer)) as ParticleRenderer[];
				for (int i = 0, iEnd = aParticleRenderers != null ? aParticleRenderers.Length : 0; i < iEnd; ++i)
				{
					aParticleRenderers[i].material.SetColor("_Tone", new Color(anIncVal, anIncVal, anIncVal, 1.0f));
				}
			}
			Widget aRoot = Root;
			aRoot.Grayed = bMakeDark;
			// The root form and each form before it in the manager's list get the same Grayed
			// value.
			for (var aFormIterator = Manager.Singleton.FindForm((Form)aRoot).Previous; aFormIterator != null; aFormIterator = aFormIterator.Previous)
			{
				aFormIterator.Value.Form.Grayed = bMakeDark;
			}
			Widget anParent = Parent;
			if (anParent != null)
			{
				// This loop starts at this widget itself, and it and each later sibling get the
				// opposite of bMakeDark.
				for (var aWidgetIterator = anParent.FindChild(this); aWidgetIterator != null; aWidgetIterator = aWidgetIterator.Next)
				{
					aWidgetIterator.Value.Grayed = !bMakeDark;
				}
			}
		}
	}
}
