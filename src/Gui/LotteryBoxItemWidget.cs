/*
 * Shows one lottery box prize. setItem looks up the item defaults by id, then shows the item's
 * icon with the extension removed and its name, or hides the icon for an empty cell. The animation
 * widget is hidden every time the image is set.
 */
namespace Gui
{
	using System;
	using Logic;
	using Protocol;
	using UnityEngine;

	public class LotteryBoxItemWidget : CustomWidget
	{
		public const string TypeName = "lotteryBoxItem";

		protected Loot.ItemDesc _itemDesc;

		[Widget.BindWidget("itemAnimation")]
		protected AnimationWidget _itemAnimation;

		[Widget.BindWidget("itemImage")]
		protected ImageWidget _itemImage;

		[Widget.BindWidget("itemNameText")]
		protected RichTextWidget _itemNameText;

		public LotteryBoxItemWidget()
		{
			if (GetType() == typeof(LotteryBoxItemWidget))
				Reset();
		}

		public bool isHasItem
		{
			get
			{
				return !(null == _itemDesc);
			}
		}

		public override string GetTypeName()
		{
			return TypeName;
		}

		public void setItem(uint itemId, int count)
		{
			if (itemId != uint.MaxValue)
				_itemDesc = GameCore.getSession().itemsCollection.getItemDefaults(itemId);
			else
				_itemDesc = null;

			_setItemImage();

			if (isHasItem && _itemNameText != null && _itemDesc != null)
			{
				_itemNameText.Visible = isHasItem;
				_itemNameText.Format(_itemDesc.name);
			}
		}

		protected void _setItemImage()
		{
			if (_itemImage != null)
			{
				if (_itemDesc != null)
				{
					// artifact
					_itemImage.Visible = true;
					// Cuts at the last dot, so "a.b.png" gives "textures/a.b". An icon with no
					// dot, or with only a leading dot, is used whole.
					int iconPos = _itemDesc.icon.LastIndexOf('.');
					string image = "textures/" + (iconPos > 0 ? _itemDesc.icon.Substring(0, iconPos) : _itemDesc.icon);
					_itemImage.ImageId = image;
				}
				else
				{
					// empty cell
					_itemImage.Visible = false;
				}
			}

			_itemAnimation.Visible = false;
		}
	}
}
