/*
 * Holds chat command prefixes, each ending in a space.
 */
namespace Chat
{
    struct Consts
    {

        public static string CHAT_CMD_MSG = "/msg ";

        public static string CHAT_CMD_MEGAPHONE = "/mphone ";
    }
}
