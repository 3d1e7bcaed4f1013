using System;
using System.Collections.Generic;

using Loot;
using Logic;
using ZalsaRio;
using AI;
using Common;

namespace Gui
{
	public sealed partial class StaminaMinishopForm : MinishopGoodsForRealForm
	{
		public const string TypeName = "StaminaMinishopForm";

		#region widgets

		[Widget.BindWidget("staminaProgressBarInShop")]
		StaminaProgressBar _staminaProgressBar = null;

		[Widget.BindWidget("info")]
		RichTextWidget _info = null;

		[Widget.BindWidget("ask_fiend_btn")]
		ButtonExWidget _askFriendButton = null;

		#endregion

		private static StaminaMinishopForm _form = null;

		private string _extLabel = string.Empty;

		private bool isSupportedShare; 

		public StaminaMinishopForm()
			:base()
		{
			SocialNetworkApi soc = GameCore.getSocialNetworkApi();
			isSupportedShare = (soc != null && soc.IsSupportedRequest());

			onFindItems = _findStamina;
			Reset();
		}
		
		public static StaminaMinishopForm show(string extLabel)
		{
			_form = Manager.Singleton.ActivateForm(TypeName, true) as StaminaMinishopForm;
            if (_form != null)
            {
                _form.setExtraText(extLabel);
                _form._updateForm();
            }
            return _form;
		}

        public static StaminaMinishopForm show(string extLabel, IMinishopAction actionOnExit)
		{
			_form = Manager.Singleton.ActivateForm(TypeName, true) as StaminaMinishopForm;
            if (_form != null)
            {
                _form.actionOnExit = actionOnExit;
                _form.setExtraText(extLabel);
                _form._updateForm();
            }
            return _form;
		}

		public static void updateForm()
		{
			if(_form != null)
				_form._updateForm();
		}
		
		protected override void _updateForm()
		{
			base._updateForm();
			_updateAskFriendState();
			if (!string.IsNullOrEmpty(_extLabel))
			{
				_info.Format(_extLabel, "<br>");
			}
			else
			{
				_info.Format(string.Empty, string.Empty);
			}
		}
		
		protected override void _update()
		{
			base._update();
			updateStaminaBar();
			_updateAskFriendState();
		}

        bool _findStamina(Loot.ItemDesc desc, bool findOnlyAvaliable)
        {
			var session = GameCore.getSession();
			if(desc.subtype == ItemDecl.ItemSubtypes.Stamina && session != null && session.playerData != null && session.playerData.itemsForCredits != null) 
			{ 
				if(findOnlyAvaliable) {
					foreach(var itemUid in session.playerData.itemsForCredits.staminaMiniShopList) {
						if(itemUid == desc.uid) {
							return true;
						}
					}
				} else {
					return true;
				}
			}
			return false;
        }
		
		public override void OnActivate()
		{
			base.OnActivate();
			updateStaminaBar();
		}
		
		public override void OnDeactivate()
		{
			base.OnDeactivate();
			_form = null;
		}
		
		public override string GetTypeName()
		{
			return TypeName;
		}

		public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
		{
			base.OnButtonEvent(theButton, theEvent, theParam);
			
			if ( theEvent == ButtonEvent.Click )
			{
				if (theButton == _askFriendButton)
				{
					_processConfirmAskFriend(InfoMessageForm.InfoButton.YES);
				}
			}
		}

		private void _processConfirmAskFriend(InfoMessageForm.InfoButton button)
		{
            if (button == InfoMessageForm.InfoButton.YES)
            {
                 var session = GameCore.getSession();
                if (session != null && session.serverLocation != null)
                {
                    _askFriendButton.Enabled = false;
                    
                    DateTime newTime = session.serverTime;
                    newTime = newTime.AddHours(session.baseCoefficients.staminaHelp_requestTimeout);
                    session.playerData.description.timeEnableAskFriendStamina = newTime.ToBinary();
                    session.serverLocation.staminaAskFriendRequest(_processStaminaAskFriendAnswer);
                }
            }
		}

        void _processStaminaAskFriendAnswer(string result, int status)
        {
            if (false == string.IsNullOrEmpty(result))
            {
                SocialNetworkApi StaminaSocial = GameCore.getSocialNetworkApi();
                if (StaminaSocial != null)
                {
                    var captionText = TextManager.Singleton.GetText(ShowAwardTask._checkText("AD_AskFriendStamina_title"));   
                    var linkText = string.Format("{0} {1}", TextManager.Singleton.GetText(ShowAwardTask._checkText("AD_KB_Wall_Text")), TextManager.Singleton.GetText(ShowAwardTask._checkText("AD_AskFriendStamina_text")));
                    var descriptionText = TextManager.Singleton.GetText(ShowAwardTask._checkText("AD_AskFriendStamina_description"));
                    var actions = new List<PublishAction>();
                    actions.Add(new PublishAction( TextManager.Singleton.GetText(ShowAwardTask._checkText("AD_AskFriendStamina_Action"))) );
                    // публикуем
                    #if !UNITY_EDITOR
                    StaminaSocial.Publish(result, null, captionText, linkText, descriptionText, "awards/need_stamina_90x90.png", null, actions, null, x =>
                    {
                        if (false == String.IsNullOrEmpty(x) && x != "0")
                        {
                            var session = GameCore.getSession();
                            if (session != null)
                            {
                                InfoMessageTask t = new InfoMessageTask(InfoMessageForm.DialogMode.OkOnly, InfoMessageForm.BackType.Princess, null);
                                session.addTask(t);
                                t.setTitle("MT_Warning");
                                t.setText("MS_AskFriendStaminaRequestShown");
                            }
                        }
                    });   
                    #endif                 
                }
            }
        }
        
        public void updateStaminaBar()
        {
            if (_staminaProgressBar != null)
            {
                _staminaProgressBar.OnTick();
            }
        }

        private void setExtraText(string extLabel)
        {
            _extLabel = extLabel;
        }

        private void _updateAskFriendState()
        {         
            bool staminaIsFull = false;
            long maxStaminaForRequest = _session.baseCoefficients.staminaHelp_maxStaminaCount;
            if (_session.playerData.description.stamina <= maxStaminaForRequest && isSupportedShare)
            {
                staminaIsFull = true;

                foreach(var itemDesc in minishopItems)
                {
                    if(itemDesc.isHaveItem)
                    {
                        staminaIsFull = false;
                        break;
                    }
                }
            }

            _minishopForReal.btnOk.Visible = !staminaIsFull;
            _askFriendButton.Visible = staminaIsFull;
            
            if (staminaIsFull)
            {
                bool enabled = false;
                string tooltipString = string.Empty;

                var session = GameCore.getSession();
                if (session != null && session.playerData != null && session.playerData.description != null)
                {
                    DateTime enableAskFriendTime = DateTime.FromBinary(session.playerData.description.timeEnableAskFriendStamina);
                    DateTime serverTime = session.serverTime;
                    
                    if (serverTime >= enableAskFriendTime)
                    {
                        enabled = true;
                        tooltipString = TextManager.Singleton.GetText("MS_ButtonAskFriend_tooltip_enable");
                    }
                    else
                    {
                        TimeSpan diffTime = enableAskFriendTime - serverTime;                                            
                        string time = null;
                        if (diffTime.Hours == 0 && diffTime.Minutes == 0)
                        {
                            time = TextManager.Singleton.GetText("MS_ButtonAskFriend_tooltip_disable_fewSeconds");
                        }
                        else
                        {
                            time = TimeFormat.round(diffTime);
                        }
                        tooltipString = TextManager.Singleton.ParseAndFormat("MS_ButtonAskFriend_tooltip_disable",
                                                                             time);
                    }

                }
                
                _askFriendButton.Enabled = enabled;
                _askFriendButton.ToolTip.Text = tooltipString;
            }
        }

        public partial class StaminaShopItem : MinishopForRealItemWidget.IShopItemDesc
        {
            public StaminaShopItem(ItemDesc itemDesc)
            {
                this.itemDesc = itemDesc;
                
                var tm = TextManager.Singleton;
                
                itemNameText = itemDesc.name;
                itemEffectDescText = tm.ParseAndFormat("MS_ItemEffectDesc",
                                                        _OnContextParam,
                                                        "MS_StaminaName");
            }

            void _OnContextParam(string theName, ref string theValue, ref bool theResult)
            {
                Common.ItemTooltipHelper.OnContextParam(itemDesc, null, creditsInfo, null, theName, ref theValue, ref theResult);
            }
            
            #region IShopItemDesc implementation
            public string buyItemBtnTooltip { get { return string.Empty; } }
            public string useItemBtnTooltip { get { return string.Empty; } }
			public ulong itemsCount { get; set; }

            public string itemNameText { get; set; }

            public string itemEffectDescText { get; set; }

			public string itemCountText
			{
				get
				{
					if(itemsCount > 0)
					{
						return TextManager.Singleton.ParseAndFormat("MS_ItemsCount", itemsCount);
					}

					return string.Empty;
				}
			}

            public string itemDescIcon 
            { 
                get { return itemDesc.icon; } 
            }

            public bool isHaveItem { get; set; }

            public SharedTypes.ItemForCredits2 creditsInfo { get; set; }

			public ItemDesc itemDesc { get; set; }
			
			public MinishopForRealItemWidget shopItemWidget { get; set; }
            #endregion
        }
    }
}
