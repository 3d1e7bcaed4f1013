using System;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using Experience;
using Geom2d;
using Gui;
using Protocol;
using Xunit;
using ZENRAVIA.Server.Times;

namespace Game.Tests
{
    // The data layer that the session and the GUI stand on: the game's data read into the experience
    // table, Geom2d rects in the widget tree, attribute text parsed by Common.Convert, unix time and
    // object ids.
    public class DataLayerTests
    {
        // tests/Game.Tests/Data/DataLayer/: walk up from the test binary to the tree's root, or from this
        // source file when the build output lies outside the tree (--artifacts-path).
        private static string DataDir(string sub = "", [CallerFilePath] string source = "")
        {
            foreach (var start in new[] { AppContext.BaseDirectory, Path.GetDirectoryName(source) })
                for (var dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
                    if (Directory.Exists(Path.Combine(dir.FullName, "tests", "Game.Tests")))
                        return Path.Combine(dir.FullName, "tests", "Game.Tests", "Data", "DataLayer", sub) + "/";
            throw new DirectoryNotFoundException("tests/Game.Tests");
        }

        // The program's table (Resources/data/exp_level.xml) as the session loads it, from LogicSession.DATA_PATH;
        // a missing file and a value the item's type can't hold (the test's own bad file) fail the load.
        [Fact]
        public void ExperienceTableReadsTheGamesFileAndRefusesUnreadableFiles()
        {
            var table = new ExperienceTable();
            Assert.True(table.init(Logic.LogicSession.DATA_PATH));
            Assert.Equal(3u, table.getLevelByMonsterLeadership(70));
            int lvl = 1;
            ulong exp = 450;
            table.reCalcExperience(ref lvl, ref exp);
            Assert.Equal(3, lvl);
            Assert.Equal(50UL, exp);

            var missing = new ExperienceTable();
            Assert.False(missing.init(DataDir("nowhere")));
            Assert.Equal(uint.MaxValue, missing.getNextExpByLvl(1));
            var bad = new ExperienceTable();
            Assert.False(bad.init(DataDir("bad")));
            Assert.Equal(uint.MaxValue, bad.getNextExpByLvl(1));
        }

        [Fact]
        public void WidgetTreeClipsHitsAndIndentsWithGeom2dRects()
        {
            var root = new Widget();
            root.bindAttribute("rect", "10;20;100;50");
            var child = new Widget();
            child.bindAttribute("rect", "80;30;40;40");
            var other = new Widget();
            other.bindAttribute("rect", "-5;2;10;10");
            root.AddChild(child);
            root.AddChild(other);
            root.UpdateState();

            // The child sits at the parent's origin and is clipped by the parent's rect.
            Assert.Equal(new Geom2d.Rect(90, 50, 40, 40), child.WorldRect);
            Assert.Equal(new Geom2d.Rect(90, 50, 20, 20), child.WorldClippingRect);
            Assert.Same(child, root.HitTest(new Vector(90, 50)));
            Assert.Same(root, root.HitTest(new Vector(89, 69)));
            Assert.Null(root.HitTest(new Vector(110, 60)));   // right edge of the parent is outside
            Assert.Equal(new Geom2d.Rect(-5, 2, 125, 68), root.getChildsRect());

            // Text rects: LocalRect less the indent (left, right, top, bottom); + gives it back.
            var indent = new RectIndent(5, 10, 3, 7);
            var text = child.LocalRect - indent;
            Assert.Equal(new Geom2d.Rect(5, 3, 25, 30), text);
            Assert.Equal(child.LocalRect, text + indent);

            var engineRect = (UnityEngine.Rect)child.WorldRect;
            Assert.Equal(new UnityEngine.Rect(90, 50, 40, 40), engineRect);
        }

        [Fact]
        public void BoundAttributesAreParsedByCommonConvert()
        {
            var parent = new Widget();
            parent.bindAttribute("rect", "0;0;200;100");
            var anchor = new AnchorWidget();
            anchor.bindAttribute("rect", "7, 7, 40, 20");
            anchor.bindAttribute("anchor_margin", "5;10;20;30");
            anchor.bindAttribute("anchor_offset", "1;-2");
            anchor.bindAttribute("horz_anchor", "right");
            anchor.bindAttribute("vert_anchor", "Center");
            anchor.bindAttribute("rect", "1;2;3");              // malformed: logged, the rect stays
            parent.AddChild(anchor);
            anchor.Place();
            // x = 200 - 40 - 10 + 1; y = (100 - 20 - 20 - 30) / 2 + 20 - 2
            Assert.Equal(new Geom2d.Rect(151, 33, 40, 20), anchor.Rect);

            // The other kinds widgets bind, read in the invariant culture whatever the user's is.
            var culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.Equal(0.5f, Common.Convert.Parse(typeof(float), "0.5"));
                Assert.Equal(7u, Common.Convert.Parse(typeof(uint), " 7 "));
                Assert.Equal(-3, Common.Convert.Parse(typeof(int), "-3"));
                Assert.Equal(true, Common.Convert.Parse(typeof(bool), "1"));
                Assert.Equal(false, Common.Convert.Parse(typeof(bool), "false"));
                Assert.Equal("a;b", Common.Convert.Parse(typeof(string), "a;b"));
                Assert.Equal(new UnityEngine.Vector2(1.5f, -2f), Common.Convert.Parse(typeof(UnityEngine.Vector2), "1.5;-2"));
                Assert.Equal(new Vector(3, 4), Common.Convert.Parse(typeof(Vector), "3 4"));
                var color = (UnityEngine.Color)Common.Convert.Parse(typeof(UnityEngine.Color), "#80FF0000");
                Assert.Equal(1f, color.r);
                Assert.Equal(128 / 255f, color.a);
                Assert.Equal(1f, ((UnityEngine.Color)Common.Convert.Parse(typeof(UnityEngine.Color), "00FF00")).a);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
            Assert.Throws<FormatException>(() => Common.Convert.Parse(typeof(Geom2d.Rect), "1;2;3"));
            Assert.Throws<ArgumentException>(() => Common.Convert.Parse(typeof(WidgetHorzAnchor), "middle"));
        }

        [Fact]
        public void UnixTimeConvertsBothWays()
        {
            var when = new DateTime(2020, 1, 2, 3, 4, 5, DateTimeKind.Utc);
            Assert.Equal(1577934245, TimeManager.convertDateTimeToUnixTime(when));
            Assert.Equal(1577934245, TimeManager.convertDateTimeToUnixTime(when.ToLocalTime()));
            Assert.Equal(-1, TimeManager.convertDateTimeToUnixTime(TimeManager.originTime.AddSeconds(-0.5)));

            DateTime back = TimeManager.getDateTimeFromUnixTime(1577934245);
            Assert.Equal(when, back);
            Assert.Equal(DateTimeKind.Utc, back.Kind);
            Assert.Equal("02.01.2020 03:04", TimeManager.getDateTimeString(back));

            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            Assert.InRange(TimeManager.getUnixTime(), now - 1, now + 1);
            Assert.InRange(TimeManager.getFutureTimeFromMinutes(2) - TimeManager.getUnixTime(), 119, 121);
        }

        [Fact]
        public void MobIdsAreNodeUidsMarkedApartFromPlayers()
        {
            ObjectId mob = ObjectId.getObjectIdByMobUid(42);
            var player = new ObjectId(42);
            Assert.False(mob.isPlayer);
            Assert.True(player.isPlayer);
            Assert.False(ObjectId.invalidId.isPlayer);
            Assert.NotEqual(player, mob);
            Assert.Equal(42u, (uint)mob.value);                 // the node uid is kept in the low word
            Assert.True(mob == ObjectId.getObjectIdByMobUid(42).value);
            Assert.False(mob.isFakePlayer);
            Assert.True(player == 42UL);
            Assert.True(player != mob.value);
        }
    }
}
