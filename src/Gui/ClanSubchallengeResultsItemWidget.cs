/*
 * One row of a subchallenge results table showing place, hero name and win count over an optional
 * alternating background. OnAddedToParent hides the three text fields, and each setter shows its
 * own field, so a row displays only the values assigned to it.
 */
namespace Gui
{
public sealed class ClanSubchallengeResultsItemWidget : CustomWidget
{
	public const string TypeName = "ClanSubchallengeResultsItemWidget";
	const int _HeroNameMaxLength = 20;

	public ClanSubchallengeResultsItemWidget()
	{
		Reset();
	}

	/// <summary>
	/// True shows the alternating background image, false hides it.
	/// </summary>
	public bool odd
	{
		set { _oddBack.Visible = value; }
	}

	public override void OnAddedToParent()
	{
		base.OnAddedToParent();

		_place.Visible = false;
		_name.Visible = false;
		_wins.Visible = false;
	}

	public int place
	{
		set
		{
			_place.Visible = true;
			// A place of -1 is shown as "-".
			_place.Format( value == -1 ? "-" : value.ToString());
		}
	}

	public string heroName
	{
		set
		{
			var newHeroName = value ?? string.Empty;
			// Null becomes empty; names over 20 characters are cut to 17 plus "...", so a
			// 25-character name becomes 20 characters. Angle brackets are then replaced with
			// underscores.
			if( newHeroName.Length > _HeroNameMaxLength)
				newHeroName = newHeroName.Substring( 0, _HeroNameMaxLength - 3) + "...";
			newHeroName = newHeroName.Replace( '<', '_');
			newHeroName = newHeroName.Replace( '>', '_');

			_name.Visible = true;
			_name.Format( newHeroName);
		}
	}

	public ushort wins
	{
		set
		{
			_wins.Visible = true;
			_wins.Format( value);
		}
	}

	public override string GetTypeName()
	{
		return TypeName;
	}

	[BindWidget( "place")] private readonly RichTextWidget _place;
	[BindWidget( "name")] private readonly RichTextWidget _name;
	[BindWidget( "wins")] private readonly RichTextWidget _wins;

	[BindWidget( "odd")] private readonly ImageWidget _oddBack;
}

}
