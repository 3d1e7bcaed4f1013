/*
 * Holds data records for clan licences, point purchases, donations, challenge awards, Steam DLC
 * claims and starting a battle with an army, most of them written by an ISaver through serialize.
 * ClanLicenseActivateData is also mapped to a MongoDB document and reports whether its aura is
 * still running. DonateItemData turns a donated item stack into clan points, and points into clan
 * currency, reading the item catalogue and coefficients from the current GameCore session.
 * SteamDlcPlayerData offers a static check of its fields before use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Serialization;
using Logic;
using Loot;
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;
using Network.Core.BinSaver;
using IConvertible = Common.Serialization.IConvertible;

namespace SharedTypes
{
	/// <summary>
	/// Extra elements in a stored document are ignored on load; the BSON id is kept in MongoDB but
	/// is not part of the saver layout.
	/// </summary>
	[BsonIgnoreExtraElements]
	public class ClanLicenseActivateData : IDataStruct
	{
	    [BsonId]
        public ObjectId _id { get; set; }

	    private int _timeFinishAura = 0;
        [BsonElement("timeFinishAura", Order = 1)]
	    public int timeFinishAura { get { return _timeFinishAura; } set { _timeFinishAura = value;} }

        private uint _licenseItemId = 0;
        [BsonElement("licenseItemId", Order = 2)]
        public uint licenseItemId { get { return _licenseItemId; } set { _licenseItemId = value; } }

        #region IDataStruct Members

        public void serialize(ISaver saver)
        {
            saver.Add(ref _timeFinishAura);
            saver.Add(ref _licenseItemId);
        }

        #endregion

        /// <summary>
        /// Null-tolerant form: a missing record counts as no active aura.
        /// </summary>
        public static bool auraIsActivated(ClanLicenseActivateData data, int currTime)
	    {
	        bool res = false;
	        if (null != data)
	            res = data.auraIsActivated(currTime);
	        return res;
	    }
	    /// <summary>
	    /// Strict comparison, so at currTime equal to timeFinishAura the aura is already over.
	    /// </summary>
	    public bool auraIsActivated(int currTime)
	    {
	        return (currTime < timeFinishAura);
	    }
	}

    public class BuyClanPointsData : IDataStruct
    {
        /// <summary>
        /// Stays UInt64.MaxValue when built with the parameterless constructor.
        /// </summary>
        public ulong clanId = UInt64.MaxValue;
        public uint points;

        public BuyClanPointsData()
        {
        }

        public BuyClanPointsData(ulong clanId, uint points)
        {
            this.clanId = clanId;
            this.points = points;
        }

        public void serialize(ISaver saver)
        {
            saver.Add(ref clanId);
            saver.Add(ref points);
        }
    }

    public class DonateItemData : IDataStruct
    {
        /// <summary>
        /// UInt32.MaxValue is the value calcItemPointsCost treats as no item.
        /// </summary>
        public uint itemId = UInt32.MaxValue;
        public uint count;
        public ItemInstanceDescription inst;

        public DonateItemData()
        {
        }

        public DonateItemData(uint itemId, uint count, ItemInstanceDescription inst)
        {
            this.itemId = itemId;
            this.count = count;
            this.inst = inst;
        }

        /// <summary>
        /// Per-item points are (coeff2*price + 1) * coeff1*price, clamped to [0, limit] unless
        /// ignoreCap, then multiplied by count, rounded and capped at Int32.MaxValue. With price
        /// 10, coeff2 0.1, coeff1 2 and limit 30: (1+1)*20 = 40, capped to 30, times count 3 gives
        /// 90. Returns false with cost 0 for a null item, zero count, the UInt32.MaxValue id, an
        /// unknown item or a non-positive price, and false whenever the result is not positive.
        /// </summary>
        public static bool calcItemPointsCost(DonateItemData item, out int cost, bool ignoreCap)
        {
            bool ret = false;

            cost = 0;

            if (null!=item && item.count > 0 && item.itemId!=UInt32.MaxValue)
            {
                ItemConstuctor icon = null;
                icon = GameCore.getSession().itemsConstructor;

                ItemDesc desc = icon.getBaseItemDesc(item.itemId);
                if (null != desc && desc.itemPrice > 0)
                {
                    int itemPrice = desc.itemPrice;

                    BaseCoefficients bc = null;
                    bc = GameCore.getSession().baseCoefficients;

                    double dblCalcPoints = bc.clan_coeff2CalcPointsPerItemForDonate * ((double)itemPrice) + 1.0d;

                    dblCalcPoints *= bc.clan_coeff1CalcPointsPerItemForDonate * ((double)itemPrice);

                    // With ignoreCap set, the per-item value is neither limited nor floored at
                    // zero.
                    if (!ignoreCap)
                    {
                        dblCalcPoints = Math.Max(0,
                            Math.Min((double)bc.clan_pointsLimitPerItemForDonate, dblCalcPoints)
                            );
                    }

                    dblCalcPoints *= (double)item.count;
                    cost = (int)Math.Min(Math.Round(dblCalcPoints), Int32.MaxValue);

                    ret = (cost > 0);
                }
            }

            return ret;
        }

        #region IDataStruct Members

        public void serialize(ISaver saver)
        {
            saver.Add(ref itemId);
            saver.Add(ref count);
            saver.Add(ref inst);
        }

        #endregion

        /// <summary>
        /// Multiplies in float and floors, so fractions are dropped: 7 points at a coefficient of
        /// 0.5 give 3.
        /// </summary>
        internal static int ConvertToClanCurrency(int points)
        {
            int clancurr = 0;

            BaseCoefficients bc = GameCore.getSession().baseCoefficients;
            float dblclancurr = (float)points * (float)bc.clan_coeff3CalcTokensPerPointForDonate;
            clancurr = (int)Math.Floor(dblclancurr);

            return clancurr;
        }
    }

    public class PveChallengeAward : IDataStruct
    {
        public List<ClanPvPChallenge.Subchallenge.AwardDescription> award;
        public int place;
        public byte awardType;

        public void serialize(ISaver saver)
        {
            saver.Add(ref award);
            saver.Add(ref place);
            saver.Add(ref awardType);
        }
    }

    /// <summary>
    /// Matches PveChallengeAward field for field, with the subchallenge index written last.
    /// </summary>
    public class ClanChallengeAward : IDataStruct
    {
        public List<ClanPvPChallenge.Subchallenge.AwardDescription> award;
        public int place;
        public byte awardType;
        public byte subchallengeIndex;

        public void serialize(ISaver saver)
        {
            saver.Add(ref award);
            saver.Add(ref place);
            saver.Add(ref awardType);
            saver.Add(ref subchallengeIndex);
        }
    }

    public class SteamDlcPlayerData : IDataStruct
    {
        public string steamSessionToken;
        public List<string> items;

        public SteamDlcPlayerData()
        {
        }

        public void serialize(ISaver saver)
        {
            saver.Add(ref steamSessionToken);
            saver.Add(ref items);
        }

        /// <summary>
        /// True only when the session token is non-empty and items holds at least one entry, none
        /// of them null or empty; a null record gives false.
        /// </summary>
        public static bool check(SteamDlcPlayerData data)
        {
            bool res = false;
            if(null != data && null != data.items && 0 < data.items.Count && false == String.IsNullOrEmpty(data.steamSessionToken))
            {
                res = true;

                foreach(string s in data.items)
                {
                    if(String.IsNullOrEmpty(s))
                    {
                        res = false;
                        break;
                    }
                }
            }

            return res;
        }
    }

    public class ActivateSteamDlcResult : IDataStruct
    {
        public List<string> list;

        public void serialize(ISaver saver)
        {
            saver.Add(ref list);
        }
    }

    public class SubchallengeProgress
    {
        /// <summary>
        /// Индекс подзадачи
        /// </summary>
        public byte indexNumber;

        /// <summary>
        /// Кол-во побед в общем случае
        /// </summary>
        public ushort commonWins;

        public ushort currWins;

        /// <summary>
        /// Определяет все ли подзадачи были завершены
        /// </summary>
        public bool completeAll;
    }

    /// <summary>
    /// Written through an IConverter under the keys "id" and "use" rather than through a binary
    /// saver.
    /// </summary>
    public class StartBtlWithArmyData : IConvertible
    {
        public StartBtlWithArmyData() { }

        public StartBtlWithArmyData(uint sessId, bool usePowerRune)
        {
            this.sessId = sessId;
            this.usePowerRune = usePowerRune;
        }

        public void convert(IConverter converter)
        {
            converter.add("id", ref sessId);
            converter.add("use", ref usePowerRune);
        }

        public uint sessId;
        public bool usePowerRune;
    }
}
