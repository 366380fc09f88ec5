/*
 * Tests the user map classes against a real database, covering owner create, read, update, list
 * and delete, points and lines, a second user being refused, viewing by access key, and export.
 * The constructor calls Database.Use before every test, and each test instance draws its own owner
 * and stranger ids, so maps from other tests never show up in GetAll. NewMap and NewFilledMap
 * build fixtures through the owner's objects and assert each step succeeded. AssertHolds then
 * checks a map read back against what NewFilledMap added, in creation order. A point or line can
 * only be created once its map's Create has given a positive ID.
 */
using System;
using System.Drawing;
using System.Linq;
using dorsafen.api.mymap;
using Xunit;

namespace bwp_map.Tests
{
    /// <summary>
    /// My maps (J15) through UserMap, UserMapPoint and UserMapLine, the real SqlClient, the
    /// stand-in and the procedures of db/bwp_portal.mymaps.sql.
    /// </summary>
    public class MyMapTests
    {
        /// <summary>
        /// Fixed timestamps let LastModified be compared exactly; created marks creations and
        /// changed marks later edits.
        /// </summary>
        static readonly DateTime created = new DateTime(2024, 5, 1, 10, 30, 0);
        static readonly DateTime changed = new DateTime(2024, 5, 2, 8, 15, 45);

        /// <summary>
        /// The stranger's draw is shifted by the same bound it is drawn under, which keeps it apart
        /// from the owner's id in every test that compares the two.
        /// </summary>
        readonly int owner = Database.Unique(1000000000), stranger = Database.Unique(1000000000) + 1000000000;
        const string ownerEmail = "owner@example.az", strangerEmail = "stranger@example.az";

        public MyMapTests()
        {
            // Database.Use must run before any data call in a test, which is why it sits in the
            // constructor that xUnit calls for each test.
            Database.Use();
        }

        /// <summary>
        /// Every map gets the description "Təsvir: " plus its name and the created time. Create
        /// must return true and set a positive ID, because callers use map.ID at once.
        /// </summary>
        UserMap NewMap(string name, string access)
        {
            var map = new UserMap(owner, ownerEmail);
            Assert.True(map.Create(name, "Təsvir: " + name, access, created));
            Assert.True(map.ID > 0);
            return map;
        }

        /// <summary>A map with two points and two lines (3 and 2 nodes), as the owner adds them.</summary>
        (UserMap, UserMapPoint[], UserMapLine[]) NewFilledMap(string access)
        {
            // Points take X as longitude and Y as latitude, with icons 3 and 5; AssertHolds checks
            // those exact values later.
            UserMap map = NewMap("Gəzinti", access);
            var p1 = new UserMapPoint(map.ID, owner, ownerEmail);
            Assert.True(p1.Create(49.8371, 40.3702, "Qız qalası", "Köhnə şəhər", created, 3));
            var p2 = new UserMapPoint(map.ID, owner, ownerEmail);
            Assert.True(p2.Create(49.8512, 40.3655, "Bulvar", "Dənizkənarı", created, 5));
            // A line is created from two comma-separated lists, X values and Y values, and gets
            // its name only through Update. So the last change on the map carries the changed
            // time.
            var l1 = new UserMapLine(map.ID, owner, ownerEmail);
            Assert.True(l1.Create("42844722,42844800,42844900", "25315733,25315700,25315650", created));
            Assert.True(l1.Update(l1.ID, "Yol", "Piyada yolu", changed));
            var l2 = new UserMapLine(map.ID, owner, ownerEmail);
            // The spaces after the commas are accepted: AssertHolds expects the nodes (10, 11) and
            // (20, 21).
            Assert.True(l2.Create("10, 20", "11, 21", created));
            Assert.True(l2.Update(l2.ID, "Qısa", "İki nöqtə", changed));
            // IDs rise in creation order, and AssertHolds relies on that when it compares ID
            // sequences.
            Assert.True(p1.ID > 0 && p2.ID > p1.ID && l1.ID > 0 && l2.ID > l1.ID);
            return (map, new[] { p1, p2 }, new[] { l1, l2 });
        }

        /// <summary>
        /// Compares in order, so the read map must list points and lines in creation order. A
        /// line's XYs pair the i-th X with the i-th Y; for example, "42844722,…" and "25315733,…"
        /// give Point(42844722, 25315733) first.
        /// </summary>
        static void AssertHolds(UserMap read, UserMapPoint[] points, UserMapLine[] lines)
        {
            Assert.Equal(points.Select(p => p.ID), read.Points.Select(p => p.ID));
            Assert.Equal(new[] { "Qız qalası", "Bulvar" }, read.Points.Select(p => p.Name));
            Assert.Equal(new[] { 49.8371, 49.8512 }, read.Points.Select(p => p.X));
            Assert.Equal(new[] { 40.3702, 40.3655 }, read.Points.Select(p => p.Y));
            Assert.Equal(new[] { 3, 5 }, read.Points.Select(p => p.Icon));
            Assert.Equal(lines.Select(l => l.ID), read.Lines.Select(l => l.ID));
            Assert.Equal(new[] { "Yol", "Qısa" }, read.Lines.Select(l => l.Name));
            Assert.Equal(new[] { new Point(42844722, 25315733), new Point(42844800, 25315700), new Point(42844900, 25315650) }, read.Lines[0].XYs);
            Assert.Equal(new[] { new Point(10, 11), new Point(20, 21) }, read.Lines[1].XYs);
        }

        [Fact]
        public void MapIsCreatedReadUpdatedListedAndDeletedByItsOwner()
        {
            // Both maps exist before GetAll is called, so the list must hold exactly these two, in
            // ID order.
            UserMap first = NewMap("Bakı gəzintisi", "shared");
            UserMap second = NewMap("İkinci", "public");

            var read = new UserMap(owner, ownerEmail);
            Assert.True(read.GetDetailsByID(first.ID));
            Assert.Equal(first.ID, read.ID);
            Assert.Equal("Bakı gəzintisi", read.Name);
            Assert.Equal("Təsvir: Bakı gəzintisi", read.Description);
            Assert.Equal(UserMapAccess.Shared, read.Access);
            Assert.Equal(created, read.LastModified);
            // The access key is eight hex digits, set at creation, and a new map has empty but
            // non-null Points and Lines.
            Assert.Matches("^[0-9A-Fa-f]{8}$", read.AccessKey);
            Assert.Empty(read.Points);
            Assert.Empty(read.Lines);

            // Update goes through a fresh object that only knows the owner and the map ID, so
            // nothing depends on state kept in first.
            Assert.True(new UserMap(owner, ownerEmail).Update(first.ID, "Yeni ad", "Yeni təsvir", "private", changed));
            read = new UserMap(owner, ownerEmail);
            Assert.True(read.GetDetailsByID(first.ID));
            Assert.Equal("Yeni ad", read.Name);
            Assert.Equal("Yeni təsvir", read.Description);
            Assert.Equal(UserMapAccess.Private, read.Access);
            Assert.Equal(changed, read.LastModified);

            // GetAll is static and keyed on the owner id only. It reflects the private access set
            // by the update just above.
            UserMap[] all = UserMap.GetAll(owner);
            Assert.Equal(new[] { first.ID, second.ID }, all.Select(m => m.ID));
            Assert.Equal(new[] { "Yeni ad", "İkinci" }, all.Select(m => m.Name));
            Assert.Equal(new[] { (int)UserMapAccess.Private, (int)UserMapAccess.Public }, all.Select(m => (int)m.Access));

            // After a delete, both a read and a second delete return false, and the list shrinks
            // to the remaining map.
            Assert.True(new UserMap(owner, ownerEmail).DeleteByID(first.ID));
            Assert.False(new UserMap(owner, ownerEmail).GetDetailsByID(first.ID));
            Assert.False(new UserMap(owner, ownerEmail).DeleteByID(first.ID));
            Assert.Equal(new[] { second.ID }, UserMap.GetAll(owner).Select(m => m.ID));
            Assert.True(new UserMap(owner, ownerEmail).DeleteByID(second.ID));
            Assert.Empty(UserMap.GetAll(owner));
        }

        [Fact]
        public void PointsAndLinesAreAddedReadUpdatedAndDeleted()
        {
            // The map is shared, but all reads here go through the owner, so access plays no part.
            var (map, points, lines) = NewFilledMap("shared");

            // The map read back by its owner holds the points and lines with their names and coordinates.
            var read = new UserMap(owner, ownerEmail);
            Assert.True(read.GetDetailsByID(map.ID));
            AssertHolds(read, points, lines);
            // LastModified equals changed because the line updates in NewFilledMap were the last
            // edits to the map.
            Assert.Equal(changed, read.LastModified);

            // Owner and viewer forms of a point and a line.
            var point = new UserMapPoint(null, owner, ownerEmail);
            var viewedPoint = new UserMapPoint();
            var line = new UserMapLine(null, owner, ownerEmail);
            var viewedLine = new UserMapLine();
            Assert.True(point.GetDetailsByID(points[0].ID));
            Assert.True(viewedPoint.GetDetailsByID(points[1].ID, map.ID));
            Assert.True(line.GetDetailsByID(lines[0].ID));
            Assert.True(viewedLine.GetDetailsByID(lines[1].ID, map.ID));
            Assert.Equal(new[] { "Qız qalası", "Köhnə şəhər", "Bulvar", "Dənizkənarı", "Yol", "Piyada yolu", "Qısa", "İki nöqtə" },
                new[] { point.Name, point.Description, viewedPoint.Name, viewedPoint.Description,
                        line.Name, line.Description, viewedLine.Name, viewedLine.Description });
            // A viewer read fails when the given map ID is not the item's own map.
            Assert.False(new UserMapPoint().GetDetailsByID(points[0].ID, map.ID + 1));
            Assert.False(new UserMapLine().GetDetailsByID(lines[0].ID, map.ID + 1));

            // Updates.
            DateTime later = changed.AddHours(1);
            // Updating a point or a line also moves the map's LastModified to the time given, here
            // later.
            Assert.True(new UserMapPoint(map.ID, owner, ownerEmail).Update(points[0].ID, "Qız qalası (XII əsr)", "Muzey", 49.8372, 40.3703, later, 7));
            Assert.True(new UserMapLine(map.ID, owner, ownerEmail).Update(lines[1].ID, "Qısa yol", "Dəyişdi", later));
            read = new UserMap(owner, ownerEmail);
            Assert.True(read.GetDetailsByID(map.ID));
            Assert.Equal(later, read.LastModified);
            UserMapPoint p = read.Points.Single(x => x.ID == points[0].ID);
            Assert.Equal("Qız qalası (XII əsr)", p.Name);
            Assert.Equal(49.8372, p.X);
            Assert.Equal(40.3703, p.Y);
            Assert.Equal(7, p.Icon);
            // The point's description is checked through the owner's point object, not through the
            // map's Points list.
            point = new UserMapPoint(null, owner, ownerEmail);
            Assert.True(point.GetDetailsByID(points[0].ID));
            Assert.Equal("Muzey", point.Description);
            UserMapLine l = read.Lines.Single(x => x.ID == lines[1].ID);
            Assert.Equal("Qısa yol", l.Name);
            // Renaming a line through Update leaves its nodes as they were.
            Assert.Equal(new[] { new Point(10, 11), new Point(20, 21) }, l.XYs);

            // Deletes.
            Assert.True(new UserMapPoint(map.ID, owner, ownerEmail).DeleteByID(points[0].ID, later));
            Assert.True(new UserMapLine(map.ID, owner, ownerEmail).Delete(lines[0].ID, later));
            Assert.False(new UserMapPoint(map.ID, owner, ownerEmail).DeleteByID(points[0].ID, later));
            Assert.False(new UserMapLine(map.ID, owner, ownerEmail).Delete(lines[0].ID, later));
            Assert.False(new UserMapPoint(null, owner, ownerEmail).GetDetailsByID(points[0].ID));
            Assert.False(new UserMapLine(null, owner, ownerEmail).GetDetailsByID(lines[0].ID));
            read = new UserMap(owner, ownerEmail);
            Assert.True(read.GetDetailsByID(map.ID));
            Assert.Equal(new[] { points[1].ID }, read.Points.Select(x => x.ID));
            Assert.Equal(new[] { lines[1].ID }, read.Lines.Select(x => x.ID));

            // Deleting the map also makes its remaining point and line unreadable, in both owner
            // and viewer form.
            Assert.True(new UserMap(owner, ownerEmail).DeleteByID(map.ID));
            Assert.False(new UserMapPoint(null, owner, ownerEmail).GetDetailsByID(points[1].ID));
            Assert.False(new UserMapLine().GetDetailsByID(lines[1].ID, map.ID));
        }

        [Fact]
        public void AnotherUserGetsAndChangesNothing()
        {
            // The map is public, yet a stranger still may not read or change it through the
            // owner-keyed calls.
            var (map, points, lines) = NewFilledMap("public");

            var other = new UserMap(stranger, strangerEmail);
            // A failed read leaves Name null and Points empty rather than null.
            Assert.False(other.GetDetailsByID(map.ID));
            Assert.Null(other.Name);
            Assert.Empty(other.Points);
            Assert.Empty(UserMap.GetAll(stranger));
            Assert.False(other.Update(map.ID, "Oğurlandı", "", "public", changed));
            Assert.False(other.DeleteByID(map.ID));

            var point = new UserMapPoint(map.ID, stranger, strangerEmail);
            // Someone other than the map's owner cannot add a point or line to it. A failed line
            // Create leaves ID at 0.
            Assert.False(point.Create(1, 2, "Yad nöqtə", "", changed, 1));
            Assert.False(point.GetDetailsByID(points[0].ID));
            Assert.False(point.Update(points[0].ID, "Yad", "", 1, 2, changed, 1));
            Assert.False(point.DeleteByID(points[0].ID, changed));
            var line = new UserMapLine(map.ID, stranger, strangerEmail);
            Assert.False(line.Create("1,2", "3,4", changed));
            Assert.Equal(0, line.ID);
            Assert.False(line.GetDetailsByID(lines[0].ID));
            Assert.False(line.Update(lines[0].ID, "Yad", "", changed));
            Assert.False(line.Delete(lines[0].ID, changed));

            // The owner's map is as it was.
            var read = new UserMap(owner, ownerEmail);
            // The owner still sees the same name, access and LastModified, so none of the
            // stranger's calls changed anything.
            Assert.True(read.GetDetailsByID(map.ID));
            Assert.Equal("Gəzinti", read.Name);
            Assert.Equal(UserMapAccess.Public, read.Access);
            Assert.Equal(changed, read.LastModified);
            AssertHolds(read, points, lines);
        }

        [Fact]
        public void ViewByKeyFollowsTheMapsAccess()
        {
            var (shared, points, lines) = NewFilledMap("shared");
            var owned = new UserMap(owner, ownerEmail);
            Assert.True(owned.GetDetailsByID(shared.ID));
            // The key is only available through the owner's read, and it is then used as a viewer
            // would use it.
            string key = owned.AccessKey;

            // Shared: the key lets a viewer see the whole map, name included.
            var view = new UserMap();
            // GetDetailsByID returns true whenever the map exists. AdminStatus tells whether the
            // caller may see its content.
            Assert.True(view.GetDetailsByID(shared.ID, key, false));
            Assert.True(view.AdminStatus);
            Assert.Equal(shared.ID, view.ID);
            Assert.Equal("Gəzinti", view.Name);
            Assert.Equal("Təsvir: Gəzinti", view.Description);
            Assert.Equal(UserMapAccess.Shared, view.Access);
            Assert.Equal(changed, view.LastModified);
            AssertHolds(view, points, lines);
            view = new UserMap();
            // The key is matched regardless of case.
            Assert.True(view.GetDetailsByID(shared.ID, key.ToLowerInvariant(), false));
            Assert.True(view.AdminStatus);

            // Shared, another key or none: nothing, unless the caller is an admin.
            foreach (string wrong in new[] { "00000000", null })
            {
                view = new UserMap();
                // With another key or none, the call still returns true, but AdminStatus is false
                // and the name, points and lines stay empty.
                Assert.True(view.GetDetailsByID(shared.ID, wrong, false));
                Assert.False(view.AdminStatus);
                Assert.Null(view.Name);
                Assert.Empty(view.Points);
                Assert.Empty(view.Lines);
            }
            view = new UserMap();
            // The third argument true grants the full map without any key.
            Assert.True(view.GetDetailsByID(shared.ID, null, true));
            Assert.True(view.AdminStatus);
            Assert.Equal("Gəzinti", view.Name);
            AssertHolds(view, points, lines);

            // Public: any key or none.
            UserMap open = NewMap("Açıq", "public");
            view = new UserMap();
            // For a public map, a null key is enough.
            Assert.True(view.GetDetailsByID(open.ID, null, false));
            Assert.True(view.AdminStatus);
            Assert.Equal("Açıq", view.Name);
            Assert.Equal(UserMapAccess.Public, view.Access);

            // Private: not even with its own key; its points and lines have no viewer form.
            Assert.True(new UserMap(owner, ownerEmail).Update(shared.ID, "Gizli", "", "private", changed));
            view = new UserMap();
            Assert.True(view.GetDetailsByID(shared.ID, key, false));
            Assert.False(view.AdminStatus);
            Assert.Null(view.Name);
            Assert.False(new UserMapPoint().GetDetailsByID(points[0].ID, shared.ID));
            Assert.False(new UserMapLine().GetDetailsByID(lines[0].ID, shared.ID));

            // No such map.
            Assert.False(new UserMap().GetDetailsByID(int.MaxValue, key, true));
        }

        [Fact]
        public void ExportHoldsTheMapWithItsPointsAndLines()
        {
            // The map is private and Export is called on an empty UserMap, so Export ignores
            // access and owner. An unknown ID returns false.
            var (map, points, lines) = NewFilledMap("private");

            var export = new UserMap();
            Assert.True(export.Export(map.ID));
            Assert.Equal(map.ID, export.ID);
            Assert.Equal("Gəzinti", export.Name);
            Assert.Equal("Təsvir: Gəzinti", export.Description);
            Assert.Equal(changed, export.LastModified);
            Assert.Equal(new[] { "Qız qalası", "Bulvar" }, export.Points.Select(p => p.Name));
            Assert.Equal(new[] { "Köhnə şəhər", "Dənizkənarı" }, export.Points.Select(p => p.Description));
            Assert.Equal(new[] { 49.8371, 49.8512 }, export.Points.Select(p => p.X));
            Assert.Equal(new[] { 40.3702, 40.3655 }, export.Points.Select(p => p.Y));
            Assert.Equal(new[] { "Yol", "Qısa" }, export.Lines.Select(l => l.Name));
            Assert.Equal(new[] { "Piyada yolu", "İki nöqtə" }, export.Lines.Select(l => l.Description));
            Assert.Equal(new[] { new Point(42844722, 25315733), new Point(42844800, 25315700), new Point(42844900, 25315650) }, export.Lines[0].XYs);
            Assert.Equal(new[] { new Point(10, 11), new Point(20, 21) }, export.Lines[1].XYs);

            Assert.False(new UserMap().Export(int.MaxValue));
        }
    }
}
