/*
 * Each row is turned into its worksheet XML when it is added, so a Sheet holds finished row
 * strings and ToXml only adds the frozen pane, the column widths and the wrapper. Save then builds
 * the package parts: content types, the root relationship, a workbook listing the sheets with
 * sheetId and rId numbered from 1, the workbook relationships, the fixed stylesheet and one
 * worksheet part per sheet. These parts are written as UTF-8 without a BOM into a new zip at path.
 * The style number written into each cell is a position in the cellXfs list of Styles, so the two
 * must stay in step.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Security;
using System.Text;

namespace SMU_Auto_Cailbration
{
    /// <summary>
    /// Writes a minimal .xlsx (SpreadsheetML in a zip): one worksheet per AddSheet, in that
    /// order. Numbers are written as numbers, text as inline strings. Styles: 0 plain, 1 bold,
    /// 2 header (bold, grey fill, thin border), 3 data (thin border).
    /// </summary>
    public class XlsxWriter
    {
        /// <summary>
        /// List order gives both the tab order and the part numbers sheet1.xml, sheet2.xml and so
        /// on.
        /// </summary>
        private readonly List<Sheet> _sheets = new List<Sheet>();

        public class Sheet
        {
            internal readonly string Name;
            /// <summary>
            /// Each row's number is fixed at the moment it is added and cannot change afterwards.
            /// </summary>
            private readonly List<string> _rows = new List<string>();   // <row> XML
            private double[] _widths;
            private int _freezeRows, _freezeCols;

            internal Sheet(string name) { Name = name; }

            public int RowCount => _rows.Count;

            public void AddRow(params object[] cells) => Add(0, cells);
            public void AddBoldRow(params object[] cells) => Add(1, cells);
            public void AddHeaderRow(params object[] cells) => Add(2, cells);
            public void AddDataRow(params object[] cells) => Add(3, cells);
            /// <summary>
            /// A blank row is still written as an empty row element and takes a number: after two
            /// rows it is r=3, and the next row is r=4.
            /// </summary>
            public void AddBlankRow() => Add(0, new object[0]);

            /// <summary>열 너비(문자 수 단위), 0번 열부터.</summary>
            public void SetColumnWidths(double[] widths) { _widths = widths; }

            /// <summary>위쪽 rows 행과 왼쪽 cols 열을 고정한다.</summary>
            public void SetFreeze(int rows, int cols) { _freezeRows = rows; _freezeCols = cols; }

            private void Add(int style, object[] cells)
            {
                // Rows are numbered from 1 by position, and each cell reference joins the column
                // letter to that number, so the third cell of the second row is C2.
                int r = _rows.Count + 1;
                var sb = new StringBuilder();
                sb.Append("<row r=\"").Append(r).Append("\">");
                for (int c = 0; c < cells.Length; c++)
                {
                    object v = cells[c];
                    string text = v as string;
                    // Empty cells are left out, keeping the style only where there is content.
                    if (v == null || text == "") continue;
                    // The column comes from the cell's index, not from a count of written cells,
                    // so skipped cells leave a gap: {"a", null, 5} writes A1 and C1.
                    sb.Append("<c r=\"").Append(ColumnName(c)).Append(r).Append("\" s=\"").Append(style).Append('"');
                    double d;
                    // Only a boxed numeric value becomes a number; a numeric string such as "12"
                    // stays text.
                    if (text == null && IsNumber(v, out d))
                        sb.Append("><v>").Append(d.ToString("R", CultureInfo.InvariantCulture)).Append("</v></c>");
                    else
                        sb.Append(" t=\"inlineStr\"><is><t xml:space=\"preserve\">")
                          .Append(SecurityElement.Escape(Convert.ToString(v, CultureInfo.InvariantCulture)))
                          .Append("</t></is></c>");
                }
                _rows.Add(sb.Append("</row>").ToString());
            }

            // NaN and infinities have no cell form in SpreadsheetML, so they are written as text.
            private static bool IsNumber(object v, out double d)
            {
                d = 0;
                if (!(v is double || v is float || v is int || v is long || v is short || v is decimal)) return false;
                // A decimal keeps only the precision a double can hold.
                d = Convert.ToDouble(v, CultureInfo.InvariantCulture);
                return !double.IsNaN(d) && !double.IsInfinity(d);
            }

            internal string ToXml()
            {
                var sb = new StringBuilder();
                sb.Append("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>")
                  .Append("<worksheet xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\">");
                if (_freezeRows > 0 || _freezeCols > 0)
                {
                    // Rows and columns frozen together give bottomRight, rows only give
                    // bottomLeft, and columns only give topRight.
                    string pane = _freezeRows > 0 && _freezeCols > 0 ? "bottomRight" : _freezeRows > 0 ? "bottomLeft" : "topRight";
                    sb.Append("<sheetViews><sheetView workbookViewId=\"0\"><pane");
                    if (_freezeCols > 0) sb.Append(" xSplit=\"").Append(_freezeCols).Append('"');
                    if (_freezeRows > 0) sb.Append(" ySplit=\"").Append(_freezeRows).Append('"');
                    // topLeftCell is the first unfrozen cell, so freezing 1 row and 2 columns
                    // gives C2.
                    sb.Append(" topLeftCell=\"").Append(ColumnName(_freezeCols)).Append(_freezeRows + 1)
                      .Append("\" activePane=\"").Append(pane).Append("\" state=\"frozen\"/></sheetView></sheetViews>");
                }
                // sheetViews, cols and sheetData are written in the element order the
                // SpreadsheetML schema requires.
                if (_widths != null && _widths.Length > 0)
                {
                    sb.Append("<cols>");
                    for (int i = 0; i < _widths.Length; i++)
                        sb.Append("<col min=\"").Append(i + 1).Append("\" max=\"").Append(i + 1).Append("\" width=\"")
                          .Append(_widths[i].ToString(CultureInfo.InvariantCulture)).Append("\" customWidth=\"1\"/>");
                    sb.Append("</cols>");
                }
                sb.Append("<sheetData>");
                foreach (string row in _rows) sb.Append(row);
                return sb.Append("</sheetData></worksheet>").ToString();
            }
        }

        public Sheet AddSheet(string name)
        {
            var s = new Sheet(name);
            _sheets.Add(s);
            return s;
        }

        /// <summary>0 → A, 25 → Z, 26 → AA.</summary>
        private static string ColumnName(int index)
        {
            string name = "";
            // Bijective base 26, with no zero digit. For index 26: n=27 gives (26 % 26) → 'A',
            // then n=26/26=1 gives 'A', so the result is "AA".
            for (int n = index + 1; n > 0; n = (n - 1) / 26)
                name = (char)('A' + (n - 1) % 26) + name;
            return name;
        }

        /// <summary>
        /// Font 0 is regular and font 1 bold. Fills 0 and 1 are the reserved none and gray125
        /// entries and fill 2 is the grey solid. Border 1 is thin on all four sides. The four
        /// cellXfs, in order, are style numbers 0 to 3.
        /// </summary>
        private const string Styles =
            "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>" +
            "<styleSheet xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\">" +
            "<fonts count=\"2\"><font><sz val=\"11\"/><name val=\"맑은 고딕\"/></font><font><b/><sz val=\"11\"/><name val=\"맑은 고딕\"/></font></fonts>" +
            "<fills count=\"3\"><fill><patternFill patternType=\"none\"/></fill><fill><patternFill patternType=\"gray125\"/></fill>" +
            "<fill><patternFill patternType=\"solid\"><fgColor rgb=\"FFD9D9D9\"/><bgColor indexed=\"64\"/></patternFill></fill></fills>" +
            "<borders count=\"2\"><border><left/><right/><top/><bottom/><diagonal/></border>" +
            "<border><left style=\"thin\"/><right style=\"thin\"/><top style=\"thin\"/><bottom style=\"thin\"/><diagonal/></border></borders>" +
            "<cellStyleXfs count=\"1\"><xf numFmtId=\"0\" fontId=\"0\" fillId=\"0\" borderId=\"0\"/></cellStyleXfs>" +
            "<cellXfs count=\"4\"><xf numFmtId=\"0\" fontId=\"0\" fillId=\"0\" borderId=\"0\" xfId=\"0\"/>" +
            "<xf numFmtId=\"0\" fontId=\"1\" fillId=\"0\" borderId=\"0\" xfId=\"0\" applyFont=\"1\"/>" +
            "<xf numFmtId=\"0\" fontId=\"1\" fillId=\"2\" borderId=\"1\" xfId=\"0\" applyFont=\"1\" applyFill=\"1\" applyBorder=\"1\"/>" +
            "<xf numFmtId=\"0\" fontId=\"0\" fillId=\"0\" borderId=\"1\" xfId=\"0\" applyBorder=\"1\"/></cellXfs>" +
            "<cellStyles count=\"1\"><cellStyle name=\"Normal\" xfId=\"0\" builtinId=\"0\"/></cellStyles></styleSheet>";

        public void Save(string path)
        {
            const string head = "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>";
            const string rel = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";
            var types = new StringBuilder(head + "<Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\">" +
                "<Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/>" +
                "<Default Extension=\"xml\" ContentType=\"application/xml\"/>" +
                "<Override PartName=\"/xl/workbook.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.sheet.main+xml\"/>" +
                "<Override PartName=\"/xl/styles.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.styles+xml\"/>");
            var book = new StringBuilder(head + "<workbook xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\" xmlns:r=\"" + rel + "\"><sheets>");
            var bookRels = new StringBuilder(head + "<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\">");
            // Counting from 1 keeps the part name sheetN, sheetId N and rIdN the same for each
            // sheet.
            for (int i = 1; i <= _sheets.Count; i++)
            {
                types.Append("<Override PartName=\"/xl/worksheets/sheet").Append(i)
                     .Append(".xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.worksheet+xml\"/>");
                // Sheet names are XML-escaped for the attribute.
                book.Append("<sheet name=\"").Append(SecurityElement.Escape(_sheets[i - 1].Name)).Append("\" sheetId=\"").Append(i)
                    .Append("\" r:id=\"rId").Append(i).Append("\"/>");
                bookRels.Append("<Relationship Id=\"rId").Append(i).Append("\" Type=\"").Append(rel)
                        .Append("/worksheet\" Target=\"worksheets/sheet").Append(i).Append(".xml\"/>");
            }
            // The styles relationship takes the id after the last sheet.
            bookRels.Append("<Relationship Id=\"rId").Append(_sheets.Count + 1).Append("\" Type=\"").Append(rel)
                    .Append("/styles\" Target=\"styles.xml\"/></Relationships>");

            // File.Create replaces any existing file. The zip is disposed before the file stream,
            // so the archive's central directory is written before the file closes.
            using (FileStream fs = File.Create(path))
            using (var zip = new ZipArchive(fs, ZipArchiveMode.Create))
            {
                Put(zip, "[Content_Types].xml", types.Append("</Types>").ToString());
                // The root relationship points the package at xl/workbook.xml.
                Put(zip, "_rels/.rels", head + "<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\">" +
                    "<Relationship Id=\"rId1\" Type=\"" + rel + "/officeDocument\" Target=\"xl/workbook.xml\"/></Relationships>");
                Put(zip, "xl/workbook.xml", book.Append("</sheets></workbook>").ToString());
                Put(zip, "xl/_rels/workbook.xml.rels", bookRels.ToString());
                Put(zip, "xl/styles.xml", Styles);
                for (int i = 0; i < _sheets.Count; i++)
                    Put(zip, "xl/worksheets/sheet" + (i + 1) + ".xml", _sheets[i].ToXml());
            }
        }

        private static void Put(ZipArchive zip, string name, string xml)
        {
            // Disposing the writer flushes and closes the entry stream before the next
            // CreateEntry, which a zip archive in Create mode needs, because it allows only one
            // open entry at a time.
            using (var w = new StreamWriter(zip.CreateEntry(name).Open(), new UTF8Encoding(false)))
            {
                w.Write(xml);
            }
        }
    }
}
