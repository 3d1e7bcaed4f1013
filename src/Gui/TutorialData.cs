/*
 * Data holders for tutorial steps that are filled from named string attributes. TutorialData
 * describes one step: its kind, target form and widget, localized texts, round and step numbers,
 * alignment, condition and statistics tag. TutorialTableRowData describes a text and image row
 * attached to a step. SetAttribute maps each attribute name to a field, converting numbers,
 * booleans and enum values, and resolves text ids through TextManager when they are assigned.
 * TutorialDescription groups a part's step list with its next part and reads and writes that
 * part's disabled flag on the current session. The three statistics classes each pair an event
 * source with a parsed TutorialStatisticsData.
 */
using Common;
using System;
using System.Collections.Generic;
using UnityEngine;
using Logic;

namespace Gui
{
    public class TutorialStatisticsData
    {
        public TutorialStatisticsData()
        {
            // All four fields start null, so any part missing from the source string stays null
            // rather than empty.
            this.Subtype3 = this.Subtype2 = this.Subtype1 = this.EventName = null;
        }

        /// <summary>
        /// Splits on commas and fills up to four fields in order, ignoring extra parts. For
        /// example, "battle,start,1" gives EventName battle, Subtype1 start, Subtype2 "1" and
        /// Subtype3 null, and "a,,b" leaves Subtype1 as an empty string.
        /// </summary>
        public TutorialStatisticsData(string source) : this()
        {
            if (!string.IsNullOrEmpty(source))
            {
                var splittedData = source.Split(',');

                if (splittedData != null && splittedData.Length > 0)
                {
                    this.EventName = splittedData[0];

                    if (splittedData.Length > 1)
                    {
                        this.Subtype1 = splittedData[1];

                        if (splittedData.Length > 2)
                        {
                            this.Subtype2 = splittedData[2];

                            if (splittedData.Length > 3)
                            {
                                this.Subtype3 = splittedData[3];
                            }
                        }
                    }
                }
            }
        }

        public string EventName { get; set; }
        public string Subtype1 { get; set; }
        public string Subtype2 { get; set; }
        public string Subtype3 { get; set; }
    }

    public class TutorialData : IAttributes
    {
        public enum TutorialCondition
        {
            Empty,
            Heal,
            Setings,
            Attack,
            NonActive,
            WorldVisible,
            Spell,
            FullScreen
        }

        public enum TutorialType
        {
            MessageBox,
            ToolTip,
            ArenaToolTip,
            MapDescription,
            Heal,
            PrincessBox,
            CameraAnimation,
            PrincessAnimation,
            NewUnitAnimation,
            PauseIfNotExist,
            LogicAnchor,
            Pause,
            Arrow,
            Block
        }

        /// <summary>
        /// Stays MessageBox, the enum's first value, until a type attribute is set.
        /// </summary>
        protected TutorialType mType;

        protected string mTitleId = string.Empty;
        protected string mTextId = string.Empty;
        protected string mButtonId = string.Empty;

        protected string mForm = string.Empty;
        protected string mWidget = string.Empty;
        protected string mSubWidget = string.Empty;

        /// <summary>
        /// Localized texts; each is filled from its id when TitleId, TextId or ButtonId is
        /// assigned.
        /// </summary>
        protected string mTitle = string.Empty;
        protected string mText = string.Empty;
        protected string mButton = string.Empty;

        /// <summary>
        /// Both stay -1 unless a round or step attribute is set.
        /// </summary>
        protected int mRound = -1;
        protected int mStep = -1;

        protected string mUnit = string.Empty;
        protected bool mAfterMove = false;

        protected bool mPause = false;

        protected string mMouseClick = string.Empty;
        /// <summary>
        /// Stays -1 unless a possiblecell attribute is set or the property is written.
        /// </summary>
        protected int mPossibleCellID = -1;
        protected string mPossibleUnit = string.Empty;

        /// <summary>
        /// Horizontal alignment starts at the enum's zero value, vertical at top.
        /// </summary>
        protected Graphics.HorzAlign mHorzAlign;
        protected Graphics.VertAlign mVertAlign = Graphics.VertAlign.top;

        protected bool mShown = false;

        protected List<TutorialTableRowData> mTutorialTable;
        protected TutorialCondition mCondition = TutorialCondition.Empty;

        protected TutorialStatisticsData mStatisticsData;

        protected int mCraftedItemId = -1;

        public TutorialData()
        {
        }

        // locales

        public string TitleId
        {
            get { return mTitleId; }
            // Null is ignored and leaves both id and text unchanged; any other value is looked up
            // immediately and the resulting text is cached in mTitle.
            set { if (value != null){ mTitleId = value; mTitle = TextManager.Singleton.GetText(mTitleId); } }
        }

        public string TextId
        {
            get { return mTextId; }
            // Same rule as TitleId: null is ignored, and otherwise mText is cached from the
            // lookup.
            set { if (value != null) { mTextId = value; mText = TextManager.Singleton.GetText(mTextId); } }
        }

        public string ButtonId
        {
            get { return mButtonId; }
            set { if (value != null) { mButtonId = value; mButton = TextManager.Singleton.GetText(mButtonId); } }
        }

        // properties
        public TutorialType Type
        {
            get { return mType; }
            set { mType = value; }
        }

        public string Form
        {
            get { return mForm; }
        }

        public string Widget
        {
            get { return mWidget; }
        }

        public string SubWidget
        {
            get { return mSubWidget; }
        }

        public string Text
        {
            get { return mText; }
        }

        public string Title
        {
            get { return mTitle; }
        }

        public string Button
        {
            get { return mButton; }
        }

        public int Round
        {
            get { return mRound; }
        }

        public int Step
        {
            get { return mStep; }
        }

        public string Unit
        {
            get { return mUnit; }
        }

        public bool AfterMove
        {
            get { return mAfterMove; }
        }

        public bool Pause
        {
            get { return mPause; }
        }

        public string MouseClick
        {
            get { return mMouseClick; }
        }

        public int PossibleCellID
        {
            get { return mPossibleCellID; }
            set { mPossibleCellID = value; }
        }

        public string PossibleUnit
        {
            get { return mPossibleUnit; }
        }

        public Graphics.HorzAlign HorzAlign
        {
            get { return mHorzAlign; }
        }

        public Graphics.VertAlign VertAlign
        {
            get { return mVertAlign; }
        }

        public TutorialCondition Condition
        {
            get { return mCondition; }
        }

        public List<TutorialTableRowData> TutorialTable
        {
            get { return mTutorialTable; }
            set { mTutorialTable = value; }
        }

        public TutorialStatisticsData StatisticsData
        {
            get { return mStatisticsData; }
            set { mStatisticsData = value; }
        }

        public int CraftedItemId
        {
            get { return mCraftedItemId; }
            set { mCraftedItemId = value; }
        }

        // attributes
        public override bool SetAttribute(string theName, string theValue)
		{
            if (theName == "type")
            {
                // Enum.Parse matches the name case-sensitively, also accepts a numeric string, and
                // throws on an unknown name.
                this.Type = (TutorialData.TutorialType)Enum.Parse(typeof(TutorialData.TutorialType), theValue);
                return true;
            }
            else if (theName == "title")
            {
                this.TitleId = theValue;
                return true;
            }
            else if (theName == "text")
            {
                this.TextId = theValue;
                return true;
            }
            else if (theName == "button")
            {
                this.ButtonId = theValue;
                return true;
            }
            else if (theName == "form")
            {
                mForm = theValue;
                return true;
            }
            else if (theName == "widget")
            {
                mWidget = theValue;
                return true;
            }
            else if (theName == "subwidget")
            {
                mSubWidget = theValue;
                return true;
            }
            else if (theName == "round")
            {
                // Convert.ToInt32 throws FormatException on non-numeric text and turns null into
                // 0.
                mRound = System.Convert.ToInt32(theValue);
                return true;
            }
            else if (theName == "step")
            {
                mStep = System.Convert.ToInt32(theValue);
                return true;
            }
            else if (theName == "pause")
            {
                // Convert.ToBoolean accepts only "true" or "false" in any letter case, so a value
                // such as "1" throws; null yields false.
                mPause = System.Convert.ToBoolean(theValue);
                return true;
            }
            else if (theName == "mouseclick")
            {
                mMouseClick = theValue;
                return true;
            }
            else if(theName == "unit")
            {
                mUnit = theValue;
                return true;
            }
            else if (theName == "aftermove")
            {
                mAfterMove = System.Convert.ToBoolean(theValue);
                return true;
            }
            else if(theName == "possiblecell")
            {
                mPossibleCellID = System.Convert.ToInt32(theValue);
                return true;
            }
            else if(theName == "possibleunit")
            {
                mPossibleUnit = theValue;
                return true;
            }
            else if(theName == "horz_align")
            {
                // Alignment is given as the enum's numeric value rather than its name, and a
                // number outside the enum is stored unchecked.
                mHorzAlign = (Graphics.HorzAlign)System.Convert.ToInt32(theValue);
            }
            else if(theName == "vert_align")
            {
                mVertAlign = (Graphics.VertAlign)System.Convert.ToInt32(theValue);
            }
            else if(theName == "condition")
            {
                // Also numeric, e.g. 3 selects Attack by declaration order (Empty 0, Heal 1,
                // Setings 2, Attack 3).
                mCondition = (TutorialCondition)System.Convert.ToInt32(theValue);
            }
            else if (theName == "statistics")
            {
                // Each statistics attribute builds a fresh parse that replaces any earlier one.
                mStatisticsData = new TutorialStatisticsData(theValue);
                return true;
            }
            else if (theName == "crafteditem")
            {
                // crafteditem is numeric like round and step, with the same Convert.ToInt32 rules.
                mCraftedItemId = System.Convert.ToInt32(theValue); return true;
            }

            // Names not matched above return false.
            return false;
		}

        public override bool GetAttribute(string theName, ref string theValue)
        {
            // Reading attributes back is not supported: every name returns false and theValue is
            // left untouched.
            return false;
        }
    }
	
    public class TutorialTableRowData : IAttributes
    {
        protected string mTextId = string.Empty;
        protected string mText = string.Empty;
		
        protected string mImage = string.Empty;

        public TutorialTableRowData()
        {
        }
		
        // locales
		
        public string TextId
        {
            // Write-only; the resolved string is read through Text. Null leaves both the id and
            // the text unchanged.
            set { if (value != null) { mTextId = value; mText = TextManager.Singleton.GetText(mTextId); } }
        }

        public string Text
        {
            get { return mText; }
        }
		
        public string Image
        {
            get { return mImage;}
        }
		
        // attributes
        public override bool SetAttribute(string theName, string theValue)
        {
            if (theName == "text")
            {
                this.TextId = theValue;
                return true;
            }

            // Any name other than text or image returns false.
            if (theName == "image")
            {
                mImage = theValue;
                return true;
            }
			
            return false;
        }
		
        public override bool GetAttribute(string theName, ref string theValue)
        {
            return false;
        }
    }
 
    public class TutorialDescription
    {
        /// <summary>
        /// The step list starts empty, and theParams is stored as given rather than copied.
        /// </summary>
        public TutorialDescription(TutorialPart thePart, TutorialPart theNextPart, List<string> theParams, bool theCheckGlobalDisable)
        {
            mPart = thePart;
            mNextPart = theNextPart;
            mParams = theParams;
            mCheckGlobalDisable = theCheckGlobalDisable;
            mTutorialDataList = new List<TutorialData>();
        }
		
        public bool Disabled 
        { 
            get
            { 
                // With no session the part counts as disabled.
                var session = GameCore.getSession();

                if (session != null)
                {
                    return session.getTutorialDisabled(mPart);
                }

                return true;
            } 

            // With no session the write is dropped.
            set
            {
                var session = GameCore.getSession();

                if (session != null)
                {
                    session.setTutorialDisabled(mPart, value);
                }
            } 
        }
		
        public TutorialPart NextPart { get { return mNextPart; } }
		
        public List<string> Params { get { return mParams; } }

        public bool CheckGlobalDisable { get { return mCheckGlobalDisable; } }

        public List<TutorialData> TutorialDataList { get { return mTutorialDataList; } set { mTutorialDataList = value; } }

        protected List<TutorialData> mTutorialDataList;
        /// <summary>
        /// These defaults, and the initial params list, are always overwritten by the only
        /// constructor; params can end up null if null is passed in.
        /// </summary>
        protected TutorialPart mPart = TutorialPart.End;
        protected TutorialPart mNextPart = TutorialPart.End;
        protected List<string> mParams = new List<string>();
        protected bool mCheckGlobalDisable = true;
    }

    /// <summary>
    /// Pairs a quest id and chat state with the statistics tag to report for it.
    /// </summary>
    public class TutorialQuestStatistics
    {
        public uint questID;
        public ActorDialogForm.ChatFormState questState;
        public TutorialStatisticsData statisticsData;
    }

    /// <summary>
    /// Pairs a dialog name, subtype and button name with a statistics tag.
    /// </summary>
    public class TutorialDialogStatistics
    {
        public string dialogName;
        public string dialogSubtype;
        public string buttonName;
        public TutorialStatisticsData statisticsData;
    }

    /// <summary>
    /// Pairs a crafted item id with a statistics tag.
    /// </summary>
    public class TutorialCraftedItemStatistics
    {
        public uint itemId;
        public TutorialStatisticsData statisticsData;
    }
}
