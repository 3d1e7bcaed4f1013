/*
 * Configures a clan PvE challenge mob: setting SubchallengeIndex also picks the mob avatar, and
 * mobName joins a localization tag, the index as a Roman numeral and the next win number.
 * serialize writes the raw backing fields, so reading them back bypasses the SubchallengeIndex
 * setter, while getCopy goes through the properties.
 */
using Network.Core.BinSaver;

namespace SharedTypes
{
	public class PveClanChallengeInit : IDataStruct
	{
		public uint ChallengeId = uint.MaxValue;

		byte _subchallengeIndex;
		public byte SubchallengeIndex
		{
			get { return _subchallengeIndex; }
			set
			{
				_subchallengeIndex = value;
				// Indexes 1, 2 and 3 map to the three avatar names; any other value, including 0,
				// gets the first one.
				switch (_subchallengeIndex)
				{
					default:
					case 1:
						{
							mobAvatar = subchallengeOneAvatar;
							break;
						}
					case 2:
						{
							mobAvatar = subchallengeTwoAvatar;
							break;
						}
					case 3:
						{
							mobAvatar = subchallengeThreeAvatar;
							break;
						}
				}
			}
		}

		public static string subchallengeOneAvatar = "treasure";
		public static string subchallengeTwoAvatar = "treasure2";
		public static string subchallengeThreeAvatar = "treasure3";

		public string mobAvatar = "robber";//def

		public string mobName
		{
			get
			{
				// Example: index 2 and WinCount 4 give "army_clan_pve_name;II;5" with the default
				// tag and template.
				return string.Format(mobNameTemplate, mobNameLocalizationTag, ToRoman(SubchallengeIndex), _winCount+1);
			}
		}

		public static string mobNameLocalizationTag = "army_clan_pve_name";//def
		public static string mobNameTemplate = "{0};{1};{2}";

		public float PowerCurve = 2;
		public float PowerTempo = 1.1f;

		uint _winCount;
		public uint WinCount
		{
			get { return _winCount; }
			set { _winCount = value; }
		}

		public PveClanChallengeInit() { }

		public void serialize(ISaver saver)
		{
			saver.Add(ref ChallengeId);
			saver.Add(ref _subchallengeIndex);
			saver.Add(ref mobAvatar);
			saver.Add(ref PowerCurve);
			saver.Add(ref PowerTempo);
			saver.Add(ref _winCount);
		}

		public PveClanChallengeInit getCopy()
		{
			// SubchallengeIndex is assigned before mobAvatar, so the copied avatar overrides the
			// one the setter chose.
			return new PveClanChallengeInit
			{
				ChallengeId = this.ChallengeId,
				SubchallengeIndex = this.SubchallengeIndex,
				mobAvatar = this.mobAvatar,
				PowerCurve = this.PowerCurve,
				PowerTempo = this.PowerTempo,
				WinCount = this._winCount
			};
		}

		public static string ToRoman(uint number)
		{
			string res = string.Empty;
			switch(number)
			{
				case 1:res = "I";break;
				case 2:res = "II";break;
				case 3:res = "III";break;
				default:res = "unknown";break;
			}
			return res;
		}
	}

	
}
