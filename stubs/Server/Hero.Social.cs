// The social area's part of the hero's data: the "social" folder of hero.xml (Social.cs reads it).
using Storage;

namespace GameServer
{
    public partial class Hero
    {
        public Social social;

        partial void readSocial(CStorageFolder root)
        {
            social = Social.Read(root.GetFolder("social"));
        }
    }
}
