/*
 * Maps each tutorial flag to a group number and bit position, then keeps the session's player
 * settings in step when a flag changes. The constructor registers these mappings through the base
 * class. Set first applies the change through the base Set, then mirrors it by group and bit onto
 * the session's custom settings when a session is present.
 */
namespace Logic
{
    public class PlayerCustomSettings : CustomSettings
    {
        public PlayerCustomSettings()
        {
            _addTutorialFlags();
        }

        /// <summary>
        /// Group 10 holds thirty-two flags at bits 0 through 31, so the next flag starts group 11
        /// again at bit 0. A new flag belongs at the next free bit of group 11, which here is bit
        /// 3. Reusing a group and bit pair would make two flags share one stored bit.
        /// </summary>
        private void _addTutorialFlags()
        {
            _addFlagDescription(CustomFlag.Tutorial_Begin, 10, 0);
            _addFlagDescription(CustomFlag.Tutorial_Start, 10, 1);
            _addFlagDescription(CustomFlag.Tutorial_Battle_Select, 10, 2);
            _addFlagDescription(CustomFlag.Tutorial_Battle, 10, 3);
            _addFlagDescription(CustomFlag.Tutorial_Resourses, 10, 4);
            _addFlagDescription(CustomFlag.Tutorial_Quest, 10, 5);
            _addFlagDescription(CustomFlag.Tutorial_Quest_Army_Close, 10, 6);
            _addFlagDescription(CustomFlag.Tutorial_Quest_Army, 10, 7);
            _addFlagDescription(CustomFlag.Tutorial_Quest_Pass, 10, 8);
            _addFlagDescription(CustomFlag.Tutorial_Level, 10, 9);
            _addFlagDescription(CustomFlag.Tutorial_ItemShop, 10, 10);
            _addFlagDescription(CustomFlag.Tutorial_Win, 10, 11);
            _addFlagDescription(CustomFlag.Tutorial_FinalPart, 10, 12);
            _addFlagDescription(CustomFlag.Tutorial_Close_Equip, 10, 13);
            _addFlagDescription(CustomFlag.Tutorial_Quest_2, 10, 14);
            _addFlagDescription(CustomFlag.Tutorial_Node, 10, 15);
            _addFlagDescription(CustomFlag.Tutorial_Resurrection, 10, 16);
            _addFlagDescription(CustomFlag.Tutorial_SpellBook, 10, 17);
            _addFlagDescription(CustomFlag.Tutorial_Shop, 10, 18);
            _addFlagDescription(CustomFlag.Tutorial_Patrol, 10, 19);
            _addFlagDescription(CustomFlag.Tutorial_Close_Kraft, 10, 20);
            _addFlagDescription(CustomFlag.Tutorial_Kraft, 10, 21);
            _addFlagDescription(CustomFlag.Tutorial_Reinforce, 10, 22);
            _addFlagDescription(CustomFlag.Tutorial_Reinforce_Shown, 10, 23);
            _addFlagDescription(CustomFlag.Tutorial_PVP, 10, 24);
            _addFlagDescription(CustomFlag.Tutorial_Post, 10, 25);
            _addFlagDescription(CustomFlag.Tutorial_Invite, 10, 26);
            _addFlagDescription(CustomFlag.Tutorial_Invite1, 10, 27);
            _addFlagDescription(CustomFlag.Tutorial_Invite2, 10, 28);
            _addFlagDescription(CustomFlag.Tutorial_Invite3, 10, 29);

            _addFlagDescription(CustomFlag.Tutorial_Equip, 10, 30);
            _addFlagDescription(CustomFlag.Tutorial_Map_Node, 10, 31);

            _addFlagDescription(CustomFlag.Tutorial_Map_Stamina, 11, 0);
            _addFlagDescription(CustomFlag.Tutorial_Quest_3, 11, 1);
            _addFlagDescription(CustomFlag.Tutorial_Shop_2, 11, 2);
        }

        /// <summary>
        /// Returns without touching the session when the base Set yields null, when there is no
        /// session or no session settings, or when the flag has no registered description.
        /// Otherwise, enabling sets the flag's bit in its group and disabling clears it; for
        /// example, enabling Tutorial_Quest_3 sets bit 1 of group 11.
        /// </summary>
        public void Set(CustomFlag enumFlag, bool isEnable)
        {
            SharedTypes.ClientFlag clientFlag = base.Set(enumFlag, isEnable);
            if (clientFlag == null)
                return;

            if (GameCore.getSession() != null && GameCore.getSession().customSettings != null)
            {
                CustomFlagDescription flagDesc = _getFlagDescription(enumFlag);
                if (flagDesc == null)
                    return;

                if (isEnable)
                   GameCore.getSession().customSettings.setPlayerSettingsFlag(flagDesc.flagType, flagDesc.flagBit);
                else
                    GameCore.getSession().customSettings.resetPlayerSettingsFlag(flagDesc.flagType, flagDesc.flagBit);
            }
        }
    }
}
