/*
 * Renders rich text rotated by Angle degrees about the Z axis, around the centre of the widget's
 * world rectangle. CreateGeometry requests one render geometry id. UpdateGeometry uploads the text
 * images and reapplies the rotation. The Angle setter also reapplies the rotation, but only once a
 * geometry id exists.
 */
using Graphics;

namespace Gui
{
    public class RotatedRichTextWidget : RichTextWidget
    {
		public const string TypeName = "rotatedrichtext";
        /// <summary>
        /// Angle in degrees. The default of 0 draws the text unrotated.
        /// </summary>
        private float fAngle = 0f;

		public RotatedRichTextWidget () 
		{
		}
		
		public override string GetTypeName () {
			return TypeName;
		}
		
		[Widget.BindAttribute("angle")]
		public float Angle {
			get { return fAngle; }
			set {
				if (fAngle != value) {
					fAngle = value;
					// -1 means no geometry yet. Before CreateGeometry the angle is only stored,
					// and UpdateGeometry applies it later.
					if (BasicGeometryId != -1) {
						Geom2d.Vector aPt = WorldRect.Center;
						BatchedRender.Instance.ClearTransformation(BasicGeometryId);
						BatchedRender.Instance.RotateAround(BasicGeometryId, 
						                                    UnityEngine.Quaternion.AngleAxis(fAngle, new UnityEngine.Vector3(0,0,1)),
						                                    new UnityEngine.Vector3(aPt.x, aPt.y));
					}
				}
			}
		}
		
		public override void CreateGeometry() 
		{
			if (BasicGeometryId == -1) {
                // The id is requested only once per widget. The type name, Name and hash code are
                // joined into the label to tell instances apart.
                BasicGeometryId = BatchedRender.Instance.RequestGeometryId(false, GetTypeName() + ":" + Name + "-" + GetHashCode().ToString());
			}
		}
		
		public override void UpdateGeometry() 
		{
			if (BasicGeometryId != -1) {
				BatchedRender.Instance.SetImageRectList(BasicGeometryId,
				                                        mSequence,
				                                        WorldRect);
				                                        
				Geom2d.Vector aPt = WorldRect.Center;
				// The transform is cleared before rotating, so the rotation is rebuilt from the
				// current angle every time. Any gray tint is applied only after that.
				BatchedRender.Instance.ClearTransformation(BasicGeometryId);
				BatchedRender.Instance.RotateAround(BasicGeometryId, 
				                                    UnityEngine.Quaternion.AngleAxis(fAngle, new UnityEngine.Vector3(0,0,1)),
				                                    new UnityEngine.Vector3(aPt.x, aPt.y));
				
				if (Grayed) {
					BatchedRender.Instance.AdjustColor(BasicGeometryId, UnityEngine.Color.gray);
				}
			}
		}
	}
}
