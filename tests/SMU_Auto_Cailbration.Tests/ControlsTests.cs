using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using Xunit;

namespace SMU_Auto_Cailbration.Tests
{
    public class ControlsTests
    {
        private class ClickableTree : ModernTreeView
        {
            /// <summary>
            /// OnMouseDown is protected; this subclass exposes it so the test can press at exact
            /// pixel positions.
            /// </summary>
            public void Press(int x, int y) => OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
        }

        [Fact]
        public void GlyphClickTogglesChecked()
        {
            using (var form = new Form())
            {
                var tree = new ClickableTree { Dock = DockStyle.Fill, ShowCheckBoxesCustom = true };
                form.Controls.Add(tree);
                TreeNode[] n = Enumerable.Range(0, 2).Select(i => tree.Nodes.Add("n" + i)).ToArray();
                // The form is shown and its messages pumped so the tree has a handle and laid-out
                // rows. Until then a WinForms TreeNode reports empty Bounds.
                form.Show();
                Application.DoEvents();

                int afterCheck = 0;
                tree.AfterCheck += (s, e) => afterCheck++;
                int y = n[1].Bounds.Top + tree.ItemHeight / 2;
                tree.Press(150, y);                 // text area: no toggle
                Assert.False(n[1].Checked);
                tree.Press(4 + 16 + 8, y);          // check glyph of a level-0 row
                Assert.True(n[1].Checked);
                // Exactly one AfterCheck: the press in the text area raised none.
                Assert.Equal(1, afterCheck);
            }
        }

        [Fact]
        public void WorkbookReadsBackWithSheetsCellsAndFreeze()
        {
            var xw = new XlsxWriter();
            var s = xw.AddSheet("Test 결과");
            s.SetColumnWidths(new double[] { 20, 9 });
            s.AddHeaderRow("항목", "값");
            // Called after the header, so RowCount is 1 and the pane freezes one row, as asserted
            // on ySplit below.
            s.SetFreeze(s.RowCount, 0);
            s.AddDataRow("a<b", 1.5);
            xw.AddSheet("장비 정보").AddRow("x");
            string path = Path.GetTempFileName();
            xw.Save(path);

            using (var zip = ZipFile.OpenRead(path))
            {
                XDocument Part(string name) { using (var st = zip.GetEntry(name).Open()) return XDocument.Load(st); }
                XNamespace ns = "http://schemas.openxmlformats.org/spreadsheetml/2006/main";
                Assert.Equal(new[] { "Test 결과", "장비 정보" },
                    Part("xl/workbook.xml").Descendants(ns + "sheet").Select(e => (string)e.Attribute("name")));
                XDocument sheet = Part("xl/worksheets/sheet1.xml");
                XElement Cell(string r) => sheet.Descendants(ns + "c").Single(c => (string)c.Attribute("r") == r);
                Assert.Equal("항목", Cell("A1").Value);
                // The '<' must be escaped on write to read back intact.
                Assert.Equal("a<b", Cell("A2").Value);
                // A number cell carries no type attribute and keeps "1.5" with a point.
                Assert.Null(Cell("B2").Attribute("t"));
                Assert.Equal("1.5", Cell("B2").Element(ns + "v").Value);
                XElement pane = sheet.Descendants(ns + "pane").Single();
                Assert.Equal("1", (string)pane.Attribute("ySplit"));
                Assert.Equal("frozen", (string)pane.Attribute("state"));
                Assert.Equal("x", Part("xl/worksheets/sheet2.xml").Descendants(ns + "t").Single().Value);
            }
            File.Delete(path);
        }
    }
}
