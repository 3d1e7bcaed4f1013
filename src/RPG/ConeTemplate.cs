/*
 * Holds a cone shape choice and forward, forward-left and forward-right coefficients, each
 * defaulting to float.Epsilon rather than zero.
 */
namespace RPG
{
	public class ConeTemplate
	{
		public enum ConeType
		{
			None,
			Cone1_1,
			Cone3_1,
		}

		public ConeType coneType;
		public float forwardCoeff = float.Epsilon;
		public float forwardLeftCoeff = float.Epsilon;
		public float forwardRightCoeff = float.Epsilon;
	}
}
