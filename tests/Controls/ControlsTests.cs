/*
 * Checks the code-entry box, the code tree and the profile and geometry-type readers against a
 * database that each test instance builds afresh through Dbk. The database holds two profiles and
 * six objects, and each object names its parent by code, with an empty parent meaning top level.
 * The tree sits on a shown form and labels its nodes "code - name". Dispose closes the form before
 * the database copy is removed.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using braraVia.Common;
using braraVia.Controls;
using braraVia.StadtCAD;
using Xunit;

namespace Tests.Controls
{
    public class ControlsTests : IDisposable
    {
        /// <summary>
        /// Field initializers run before the constructor body, so the database copy and its
        /// registry setting exist before any record is appended.
        /// </summary>
        private readonly Dbk _Dbk = new Dbk();
        private readonly Form _Form = new Form();
        private readonly ScCodeTree _Tree = new ScCodeTree();

        public ControlsTests()
        {
            _Dbk.Append("Objektprofile.dbf", new DataRecord { { "PROFIL", "ALK" }, { "NAME", "Liegenschaften" } });
            _Dbk.Append("Objektprofile.dbf", new DataRecord { { "PROFIL", "DEW" }, { "NAME", "Entwässerung" } });
            // ALK gets folder 1 with children 11 to 13 and a childless top-level 2, while DEW gets
            // only object 5, so loading one profile must never show the other's codes.
            AddObject("ALK", "1", "", "Gebäude", "");
            AddObject("ALK", "11", "1", "Wohnhaus", "1");
            AddObject("ALK", "12", "1", "Zaun", "2");
            AddObject("ALK", "13", "1", "Baum", "3");
            AddObject("ALK", "2", "", "Wege", "2");
            AddObject("DEW", "5", "", "Kanal", "2");
            _Form.Controls.Add(_Tree);
            _Form.Show();
        }

        /// <summary>
        /// Every object gets the same RECHT, RECHT2 and INSEL_KENN. FLAECHE is 0 only for TYP "1",
        /// so Wohnhaus (code 11, TYP "1") stores 0, which FieldsGet later reads back with
        /// INSEL_KENN 2.
        /// </summary>
        private void AddObject(string strProf, string strCode, string strParent, string strName, string strTyp)
        {
            _Dbk.Append("Objekte.dbf", new DataRecord { { "PROFIL", strProf }, { "CODE", strCode }, { "PARENT", strParent }, { "NAME", strName }, { "TYP", strTyp },
                { "RECHT", "Pflicht" }, { "RECHT2", "Bestand" }, { "INSEL_KENN", 2 }, { "FLAECHE", strTyp == "1" ? 0 : 1 } });
        }

        private static string[] Texts(TreeNodeCollection nodes)
        {
            return nodes.Cast<TreeNode>().Select(n => n.Text).ToArray();
        }

        public void Dispose()
        {
            _Form.Dispose();
            _Dbk.Dispose();
        }

        /// <summary>
        /// Exposes the protected OnKeyDown so a test can send a key and see whether the control set
        /// SuppressKeyPress for it.
        /// </summary>
        private class TypedCodeInput : ScCodeInput
        {
            public bool Suppressed(Keys key)
            {
                KeyEventArgs e = new KeyEventArgs(key);
                OnKeyDown(e);
                return e.SuppressKeyPress;
            }
        }

        [Fact]
        public void CodeInputKeepsDigitsOnly()
        {
            // Assigned and appended text is expected to lose every non-digit: "A-12 b3" becomes
            // "123", and appending "x4" adds only the 4.
            TypedCodeInput input = new TypedCodeInput();
            input.Text = "A-12 b3";
            Assert.Equal("123", input.Text);
            input.AppendText("x4");
            Assert.Equal("1234", input.Text);
            Assert.True(input.Suppressed(Keys.A));
            Assert.False(input.Suppressed(Keys.D5));
            input.Value = "77";
            Assert.Equal("77", input.Text);
        }

        [Fact]
        public void CodeTreeShowsTheProfileAsTree()
        {
            _Tree.LoadObjectProfile(ObjectProfiles.Installed["ALK"]);
            Assert.Equal(new[] { "1 - Gebäude", "2 - Wege" }, Texts(_Tree.Nodes));
            TreeNode folder = _Tree.Nodes[0];
            Assert.Equal(new[] { "11 - Wohnhaus", "12 - Zaun", "13 - Baum" }, Texts(folder.Nodes));
            // The collapsed folder shows image 0, and the children with TYP 1, 2 and 3 show 2, 3
            // and 4.
            Assert.Equal(new[] { 0, 2, 3, 4 }, new[] { folder, folder.Nodes[0], folder.Nodes[1], folder.Nodes[2] }.Select(n => n.ImageIndex));
            Assert.Equal("12", ((ScDbObj)folder.Nodes[1].Tag).Code);
            // Objects holds all five ALK objects, folders and leaves alike, but not DEW's object
            // 5.
            Assert.Equal(5, _Tree.Objects.Count);

            Assert.True(_Tree.Contains("13"));
            Assert.False(_Tree.Contains("5"));
            Assert.True(_Tree.SelectObject("13"));
            Assert.Equal("13 - Baum", _Tree.SelectedNode.Text);
            Assert.False(_Tree.SelectObject("99"));
            ScObjSelectorEventArgs e = new ScObjSelectorEventArgs(_Tree.Profile, (ScDbObj)_Tree.SelectedNode.Tag);
            Assert.Equal("Liegenschaften", e.SelectedProfile.Name);
            Assert.Equal("Baum", e.SelectedObject.Name);

            // Expanding switches the folder's image to 1, and collapsing sets it back to 0.
            folder.Expand();
            Assert.Equal(1, folder.ImageIndex);
            folder.Collapse();
            Assert.Equal(0, folder.ImageIndex);
        }

        [Fact]
        public void CodeTreePutsAnObjectWithoutItsParentAtTheTopWithItsChildrenInEitherOrder()
        {
            // Neither profile has code 60, so 61 has no parent in the tree. X appends the child
            // before its parent and Y the other way round, and both must put 61 at the top with 62
            // under it.
            AddObject("X", "62", "61", "Rinne", "2");
            AddObject("X", "61", "60", "Graben", "2");
            AddObject("Y", "61", "60", "Graben", "2");
            AddObject("Y", "62", "61", "Rinne", "2");
            foreach (string strProf in new[] { "X", "Y" })
            {
                // The profile is built directly from its ID, with no row in Objektprofile.dbf.
                // FullPath joins node texts with the tree's default backslash separator.
                _Tree.LoadObjectProfile(new ObjectProfile(strProf, ""));
                Assert.Equal(new[] { "61 - Graben\\62 - Rinne" }, _Tree.Nodes.Find("62", true).Select(n => n.FullPath));
            }
        }

        [Fact]
        public void CodeTreeLoadsTheActiveProfileOfTheUserSettingOrTheGivenProfile()
        {
            // Dbk wiped the product registry key, so no active profile is set and the
            // parameterless load leaves the tree empty.
            _Tree.LoadObjectProfile();
            Assert.Empty(_Tree.Nodes);

            // Writing the user setting Objektprofil makes DEW the ID the next parameterless load
            // uses.
            ScProduct.ScSubKeyValueSet("", "Objektprofil", "DEW");
            Assert.Equal("DEW", ObjectProfiles.ActiveProfileID);
            _Tree.LoadObjectProfile();
            Assert.Equal(new[] { "5 - Kanal" }, Texts(_Tree.Nodes));
            Assert.Equal("Entwässerung", _Tree.Profile.Name);

            _Tree.Profile = ObjectProfiles.Installed["ALK"];
            Assert.Equal(new[] { "1 - Gebäude", "2 - Wege" }, Texts(_Tree.Nodes));
        }

        [Fact]
        public void FieldsGetReadsTheObjectOfTheProfileElseNull()
        {
            DataRecord fields = ObjectManager.FieldsGet("ALK", "11", "INSEL_KENN", "FLAECHE");
            Assert.Equal(2, fields.Count);
            Assert.Equal(2, braraVia.Common.Convert.ToInt(fields["INSEL_KENN"]));
            Assert.Equal("0", fields["FLAECHE"].ToString());
            Assert.Equal("Pflicht", ObjectManager.FieldsGet("DEW", "5", "RECHT", "RECHT2")["RECHT"]);
            // Code 11 exists only in ALK, so asking DEW for it yields null. An unknown profile ID
            // likewise yields null from Installed.
            Assert.Null(ObjectManager.FieldsGet("DEW", "11", "RECHT"));
            Assert.Null(ObjectProfiles.Installed["XYZ"]);
            Assert.Equal("Entwässerung", ObjectProfiles.NameOf("DEW"));
        }

        [Fact]
        public void GeometryTypeReaderReadsStringIntAndType()
        {
            // The string and int overloads map "1" to Polygon and 2 to Polyline, and an empty
            // string or an unmapped 7 to UndefinedOrFolder. The enum overload returns a display
            // name.
            Assert.Equal(GeometryType.Polygon, GeometryTypeReader.Get("1"));
            Assert.Equal(GeometryType.UndefinedOrFolder, GeometryTypeReader.Get(""));
            Assert.Equal(GeometryType.Polyline, GeometryTypeReader.Get(2));
            Assert.Equal(GeometryType.UndefinedOrFolder, GeometryTypeReader.Get(7));
            Assert.Equal("Symbol", GeometryTypeReader.Get(GeometryType.Block));
        }
    }
}
