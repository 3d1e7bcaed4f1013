// Stand-in for the game server's store of player data: one hero, read from hero.xml (the game's storage XML, see
// src/Storage/CStorageSerializer.cs) at start and kept in memory; the calls the jobs make change it, and nothing is
// written back, so every start of the server begins from the file again.
using System.Collections.Generic;
using System.IO;
using Storage;
using UnityEngine;

namespace GameServer
{
    public partial class Hero
    {
        public class Stack
        {
            public uint creature;
            public uint count;
        }

        public class Item
        {
            public uint item;
            public uint count;
        }

        public int clientId;
        /// <summary>The social-network id the hero signed in with (the guest's: "ga" and the device id).</summary>
        public string socNetworkId = string.Empty;
        public string name;
        public uint level;
        public uint exp;
        public long money;
        public long crystal;
        public long stamina;
        public uint leadership;
        public int locationId;
        public uint nodeId;
        public readonly List<Stack> army = new List<Stack>();
        public readonly List<Stack> garrison = new List<Stack>();
        public readonly List<Item> inventory = new List<Item>();
        public readonly List<Item> scrolls = new List<Item>();
        /// <summary>The friend the tutorial's battle names (RAILocation.setTutorialFriendData).</summary>
        public readonly SharedTypes.TutorialFriendData tutorialFriend = new SharedTypes.TutorialFriendData();
        /// <summary>The client's settings flags: flag type to its bits.</summary>
        public readonly Dictionary<int, uint> clientFlags = new Dictionary<int, uint>();

        /// <summary>The hero's data file: SERVER_HERO (a path, or a file name beside this one), else hero.xml.</summary>
        public static string DefaultPath
        {
            get
            {
                string file = System.Environment.GetEnvironmentVariable("SERVER_HERO");
                return dataFile(string.IsNullOrEmpty(file) ? "hero.xml" : file);
            }
        }

        /// <summary>A file of the server stand-in's data, beside hero.xml (stubs/Server).</summary>
        public static string dataFile(string name)
        {
            return Path.Combine(Application.dataPath, "stubs", "Server", name);
        }

        public static Hero Load(string fileName)
        {
            CStorageFolder root = new CStorageFolder();
            if (!CStorageSerializer.loadFromFile(fileName, root))
                throw new IOException("Can't read the hero's data from " + fileName);

            Hero hero = new Hero();
            hero.clientId = root.GetItemAsInt("client_id");
            hero.name = root.GetItemAsString("name");
            hero.level = root.GetItemAsUInt("level");
            hero.exp = root.GetItemAsUInt("exp");
            hero.money = root.GetItemAsInt64("money");
            hero.crystal = root.GetItemAsInt64("crystal");
            hero.stamina = root.GetItemAsInt64("stamina");
            hero.leadership = root.GetItemAsUInt("leadership");
            hero.locationId = root.GetItemAsInt("location");
            hero.nodeId = root.GetItemAsUInt("node");
            _readStacks(root, "army", hero.army);
            _readStacks(root, "garrison", hero.garrison);
            _readItems(root, "inventory", hero.inventory);
            _readItems(root, "scrolls", hero.scrolls);
            hero.readMap(root);
            hero.readBattle(root);
            hero.readArmy(root);
            hero.readShops(root);
            hero.readSocial(root);
            hero.readSession(root);
            return hero;
        }

        // Each area of the jobs reads its own part of hero.xml (Hero.<Area>.cs beside this file).
        partial void readMap(CStorageFolder root);
        partial void readBattle(CStorageFolder root);
        partial void readArmy(CStorageFolder root);
        partial void readShops(CStorageFolder root);
        partial void readSocial(CStorageFolder root);
        partial void readSession(CStorageFolder root);


        private static void _readStacks(CStorageFolder root, string name, List<Stack> stacks)
        {
            foreach (CStorageFolder f in folders(root, name))
                stacks.Add(new Stack { creature = f.GetItemAsUInt("creature"), count = f.GetItemAsUInt("count") });
        }

        private static void _readItems(CStorageFolder root, string name, List<Item> items)
        {
            foreach (CStorageFolder f in folders(root, name))
                items.Add(new Item { item = f.GetItemAsUInt("item"), count = f.GetItemAsUInt("count") });
        }

        /// <summary>The folders of the named list folder of root (none when it is missing).</summary>
        public static IEnumerable<CStorageFolder> folders(CStorageFolder root, string name)
        {
            CStorageFolder list = root.GetFolder(name);
            if (list == null)
                yield break;
            foreach (CStorageItem item in list.Items)
            {
                CStorageFolder folder = item as CStorageFolder;
                if (folder != null)
                    yield return folder;
            }
        }
    }
}
