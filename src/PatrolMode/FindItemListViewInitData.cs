/*
 * Sets up list data for a patrol list item showing a found item, with two reward description
 * parameters.
 */
namespace PatrolMode
{
  public class FindItemListViewInitData : ListViewInitData
  {
    public uint rewardDescrParam;
    public uint rewardDescrAddParam;

    public FindItemListViewInitData()
    {
      itemType = Gui.PatrolModeListVeiwItem.ItemType.FoundItem;
    }
  }
}
