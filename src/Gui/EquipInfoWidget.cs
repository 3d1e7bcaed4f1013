using System;
using Common;
using Loot;
using Runes;
using UnityEngine;

namespace Gui
{	
	/// <summary>
	/// Виджет отображает информацию о выданном шмоте.
	/// </summary>
	public sealed class EquipInfoWidget : CustomWidget
	{
        #region Constants

		/// <summary>
		/// Имя типа виджета.
		/// </summary>
		public const string TypeName = "equip_info";

		#endregion

		#region Fields

		#region Optional Widgets

		/// <summary>
		/// Иконка выданного предмета.
		/// </summary>
		[BindWidget("equip_icon")]
		private ImageWidget _icon;

		/// <summary>
		/// Виджет, который отображает всплывающую подсказку о выданном предмете.
		/// </summary>
		[BindWidget("equip_hint")]
		private HintAreaWidget _hint;

        /// <summary>
        /// Эффект вылетания шмота на экран
        /// </summary>
        [BindWidget("equip_effect")]
        private ParticleEmitterWidget _effect;

        #endregion


		#endregion Fields

		/// <summary>
		/// Создает экземпляр класса
		/// </summary>
		public EquipInfoWidget()
		{
			if ( GetType() == typeof(EquipInfoWidget))
			{
				Reset();
			}
		}

		public override string GetTypeName()
		{
			return TypeName;
		}

        /// <summary>
        /// Устанавливает для данного виджета необходимую информацию о шмоте 
        /// </summary>
        /// <param name="item">Шмот, который необходимо отобразить</param>
        /// <param name="rune">Руна, которую так же необходимо отобразить</param>
        public void setItem(ItemDesc item, Rune rune)
        {
            // Strips the file extension and prefixes the folder, so "items/sword.png" becomes
            // "textures/items/sword".
            _icon.ImageId = @"textures/" + item.icon.Remove(item.icon.LastIndexOf('.'));
            // The closure captures item and rune, so tooltip parameters are resolved when the
            // tooltip asks for them.
            _hint.ToolTip.Context = (string theName, ref string theValue, ref bool theResult) => {
                ItemTooltipHelper.OnContextParam(item, null, null, rune, true, theName, ref theValue, ref theResult);
            };
            
            _hint.ToolTip.Text = TextManager.Singleton.ParseAndFormat(@"WS_ResultTooltip", TextManager.Singleton.GetText(item.name)); 
        }

        public void setAura(SharedTypes.GlobalImpacts.GlobalImpactDescription impact) {
            Loot.ItemDesc i = null;
            GameCore.getSession().impactItems.TryGetValue(impact.impactId, out i);
            // Auras with no matching impact item leave the widget unchanged.
            if (i != null) {
                setItem(i, null);
            }
        }

        public void addRune(BattleLogic1.RuneAction runeData, bool withEffect) {

            this.setItem(runeData.itemDesc, runeData.rune);

            // запускаем эффект перепрыгивания
            if (withEffect) {
                _effect.StartEffectEx();
            } else {
                // Without the effect, the emitter child is removed from this widget for good.
                RemoveChild(_effect);
            }
        }

        public void setRawData(string imageId, string tooltipTextId) {
            _icon.ImageId = imageId;
            _hint.ToolTip.TextId = tooltipTextId;
        }
	}
}
