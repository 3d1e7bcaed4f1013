namespace Common
{
	/// <summary>
	/// Placeholder keys of the texts that describe an inspected hero's rating (the garrison army
	/// info tooltips resolve them).
	/// </summary>
	public static class InspectionContext
	{
		/// <summary>
		/// The next legion rating threshold above the hero's rating.
		/// </summary>
		public const string KEY_HERO_RATING_NEXT = "hero.rating_next";

		/// <summary>
		/// The rating tooltip text, which may itself hold KEY_HERO_RATING_NEXT.
		/// </summary>
		public const string KEY_HERO_RATING_TOOLTIP = "hero.rating_tooltip";

		/// <summary>
		/// The name of the hero's legion.
		/// </summary>
		public const string KEY_HERO_RATING_LEGION = "hero.rating_legion";
	}
}
