// The session area's part of the hero's data (hero.xml): the client's settings flags (HeroDescription.clientFlags),
// among them the tutorial's (flag type 10 and 11, one bit a tutorial part as Logic.PlayerCustomSettings numbers them;
// a set bit is a finished part, bit 0 of type 10 the whole tutorial). A hero without them is a new hero.
using Storage;

namespace GameServer
{
    public partial class Hero
    {
        partial void readSession(CStorageFolder root)
        {
            foreach (CStorageFolder f in folders(root, "client_flags"))
                clientFlags[f.GetItemAsInt("type")] = f.GetItemAsUInt("value");
        }
    }
}
