namespace Common
{
	/// <summary>
	/// A text context as an object: resolve has the signature of ContextKeyResolver, and a Context
	/// converts to that delegate wherever one is expected, so it can be given to
	/// TextManager.ParseAndFormat or added to a widget's Context chain with +.
	/// </summary>
	public abstract class Context
	{
		public abstract void resolve(string key, ref string value, ref bool result);

		public static implicit operator ContextKeyResolver(Context theContext)
		{
			if (theContext == null)
				return null;
			return theContext.resolve;
		}
	}
}
