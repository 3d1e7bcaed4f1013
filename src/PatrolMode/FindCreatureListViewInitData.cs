/*
 * Sets up list data for a patrol list item showing a found creature, with two reward description
 * parameters.
 */
namespace PatrolMode
{
  public class FindCreatureListViewInitData : ListViewInitData
  {
    public uint rewardDescrParam;
    public uint rewardDescrAddParam;

    public FindCreatureListViewInitData()
    {
      itemType = Gui.PatrolModeListVeiwItem.ItemType.FoundCreature;
    }
  }
}
