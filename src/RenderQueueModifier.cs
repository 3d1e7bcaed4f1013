using UnityEngine;


public class RenderQueueModifier : MonoBehaviour
{

	public enum Position
	{
		DoNotChange,
		AfterAllSolidGeometry,
		BeforeAllTransparentWithoutSorting,
		BeforeAllTransparentWithSorting,
		OffsetCurrentPosition
	};


	public Position PositionInQueue;

	/// <summary>
	/// The value of offset depends on Position field:
	/// AfterAllSolidGeometry, BeforeAllTransparentWithoutSorting, BeforeAllTransparentWithSorting - number point inside the group of layers
	/// OffsetCurrentPosition - absolute number of layers to offset current position
	/// </summary>
	public int Offset;


	/// <summary>
	/// Reading .material creates a per-renderer copy of the material, so only this object's draw
	/// order changes.
	/// </summary>
	private void Awake() 
	{
		if(	Position.DoNotChange != PositionInQueue)
		{
			Renderer _mRenderer = GetComponent<Renderer>();

			if(_mRenderer != null)
			{
				Material _mat = _mRenderer.material;
				if(_mat != null)
				{
					switch(PositionInQueue)
					{
						case Position.AfterAllSolidGeometry:
						{
							// A negative Offset cast to uint wraps around to a very large number,
							// and the int conversion in the helper then turns it back into a
							// negative shift. For example, -1 gives 2000.
							_mat.renderQueue= RenderQueuue.GetFinalSolidLayer((uint)Offset);
							break;
						}
						case Position.BeforeAllTransparentWithoutSorting:
						{
							_mat.renderQueue= RenderQueuue.GetUnsortedAlphaLayer((uint)Offset);
							break;
						}
						case Position.BeforeAllTransparentWithSorting:
						{
							_mat.renderQueue= RenderQueuue.GetSortedAlphaLayer((uint)Offset);
							break;
						}
						case Position.OffsetCurrentPosition:
						{
							_mat.renderQueue= _mat.renderQueue + Offset;
							break;
						}
					}
				}
			}
		}
	}
}
