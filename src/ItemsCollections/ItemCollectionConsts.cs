/*
 * Holds the two item collection XML file names, -1 as the invalid template id, and a create-item
 * result whose 0 value, and so default, is Error.
 */
namespace ItemsCollections
{
    public static class ItemCollectionConsts
    {
        public const string STR_ITEM_COLLECTION_TEMPLATES_FILE_NAME = "item_collection_templates.xml";
        public const string STR_ITEM_COLLECTION_GROUPS_FILE_NAME = "item_collection_groups.xml";

        public const int ITEM_COLLECTION_TEMPLATE_INVALID_ID = -1;

        public enum CreateItemResult
        {
            Error   = 0,
            Normal  = 1,
            Special = 2
        }

    } // static class ItemCollectionConsts
} // namespace ItemsCollections
