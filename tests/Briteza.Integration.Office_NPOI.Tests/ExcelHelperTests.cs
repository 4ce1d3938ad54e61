/*
 * Exercises ExcelHelper against workbooks built in memory with NPOI and saved to temp files, then
 * reopens each saved file to check the result. The tests cover Write matching nodes to configs,
 * Signature styling text and placing pictures, and ReadExcelInfo turning rows into property
 * objects for both .xls and .xlsx.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Briteza.Base.Object;
using Briteza.Integration.Assistant;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using NPOI.XSSF.UserModel;
using Xunit;

namespace Briteza.Integration.Office_NPOI.Tests
{
    public class ExcelHelperTests
    {
        #region 辅助函数
        /// <summary>
        /// Each call returns a fresh GUID-named path in the temp folder, so tests never share
        /// files.
        /// </summary>
        private static string _NewPathFile(string _strExtension)
        {
            return Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + _strExtension);
        }

        private static void _Save(IWorkbook _workbook, string _strPathFile)
        {
            using (FileStream fs = File.Create(_strPathFile))
            {
                _workbook.Write(fs);
            }
        }

        /// <summary>
        /// Reads the arguments as name/value pairs. A trailing odd element is ignored because the
        /// loop needs both i and i+1.
        /// </summary>
        private static BritezaObject _NewObject(params string[] _arrNameValue)
        {
            BritezaObject obj = new BritezaObject();
            for (int i = 0; i + 1 < _arrNameValue.Length; i += 2)
            {
                obj.SetPropVal(_arrNameValue[i], _arrNameValue[i + 1]);
            }
            return obj;
        }
        #endregion

        [Fact]
        public void Write_FillsPlainSheetQualifiedAndNamedCellsOfMatchedNodes()
        {
            string strPathFile = _NewPathFile(".xlsx");
            IWorkbook workbook = new XSSFWorkbook();
            workbook.CreateSheet("Sheet1");
            // The workbook name "Total" points at D4, so the WriteLocation "Total" below has to
            // resolve through the name to reach that cell.
            IName name = workbook.CreateName();
            name.NameName = "Total";
            name.RefersToFormula = "Sheet1!$D$4";
            _Save(workbook, strPathFile);

            BritezaObject objOrder = _NewObject("No", "PO-001", "Amount", "99");
            objOrder.type = "Order";
            BritezaRelation objLine = new BritezaRelation { lType = "Contains" };
            objLine.SetPropVal("Qty", "3");
            IList<BritezaGraphNode> lstNode = new List<BritezaGraphNode>
            {
                new BritezaGraphNode { entity = objOrder },
                new BritezaGraphNode { relation = objLine },
            };
            // "order" in lower case still matches type "Order", which shows class matching ignores
            // case. "Contains" matches the relation by lType, and "Sheet1;C3" names the sheet
            // explicitly.
            IList<BritezaObject> lstWriteCfg = new List<BritezaObject>
            {
                _NewObject("MatchClass", "order", "MatchProp", "No", "WriteLocation", "B2"),
                _NewObject("MatchClass", "Contains", "MatchProp", "Qty", "WriteLocation", "Sheet1;C3"),
                _NewObject("MatchClass", "Order", "MatchProp", "Amount", "WriteLocation", "Total"),
                _NewObject("MatchClass", "Order", "MatchProp", "Customer", "WriteLocation", "E5"),
            };

            IIntegrationHelper helper = new ExcelHelper();
            helper.Write(new Dictionary<string, IList<BritezaGraphNode>> { { strPathFile, lstNode } }, lstWriteCfg);

            ISheet sheet = NPOIHelper.OpenFile(strPathFile).GetSheet("Sheet1");
            // NPOI indexes are 0-based, so row 1 and cell 1 are B2.
            Assert.Equal("PO-001", sheet.GetRow(1).GetCell(1).StringCellValue);
            Assert.Equal("3", sheet.GetRow(2).GetCell(2).StringCellValue);
            Assert.Equal("99", sheet.GetRow(3).GetCell(3).StringCellValue);
            // Row index 4 is Excel row 5. It must not exist at all, which proves the undefined
            // Customer property created no cell at E5.
            Assert.Null(sheet.GetRow(4));
        }

        [Fact]
        public void Signature_WritesNameWithFontTimeAndPictureIntoMergedRegion()
        {
            string strPathFile = _NewPathFile(".xlsx");
            IWorkbook workbook = new XSSFWorkbook();
            ISheet sheet = workbook.CreateSheet("Sheet1");
            // Creates rows 0 to 5 ahead of time so the signature code writes into rows that
            // already exist.
            for (int i = 0; i < 6; i++)
            {
                sheet.CreateRow(i);
            }
            // A1 keeps the default style. A later assert checks its alignment is still General, so
            // signature styling must not spread to other cells.
            sheet.GetRow(0).CreateCell(0).SetCellValue("模板");
            sheet.GetRow(1).CreateCell(1).CellStyle = workbook.CreateCellStyle();
            // Merges D4:E5 (0-based rows 3 to 4, columns 3 to 4). The picture is aimed at E5,
            // inside the merge, but is expected anchored at the top-left cell D4 (row 3, column
            // 3).
            sheet.AddMergedRegion(new CellRangeAddress(3, 4, 3, 4));
            _Save(workbook, strPathFile);

            string strPicturePathFile = _NewPathFile(".jpg");
            using (Bitmap bmp = new Bitmap(40, 20))
            {
                bmp.Save(strPicturePathFile, ImageFormat.Jpeg);
            }
            IList<BritezaObject> lstSignature = new List<BritezaObject>
            {
                _NewObject("NameLocation", "B2", "SignContent", "张三", "Font", "DejaVu Sans,14,Red",
                    "TimeLocation", "C2", "TimeContent", "2026-12-10 16:00"),
                _NewObject("NameLocation", "F2", "SignContent", "李四", "Font", "DejaVu Sans,20", "UseTemplateFont", "TRUE"),
                _NewObject("NameLocation", "E5", "*SignPicturePathFile", strPicturePathFile),
            };

            IIntegrationHelper helper = new ExcelHelper();
            helper.Signature(new Dictionary<string, IList<BritezaObject>> { { strPathFile, lstSignature } });

            IWorkbook wbSigned = NPOIHelper.OpenFile(strPathFile);
            ISheet sheetSigned = wbSigned.GetSheetAt(0);
            ICell cellName = sheetSigned.GetRow(1).GetCell(1);
            Assert.Equal("张三", cellName.StringCellValue);
            Assert.Equal("DejaVu Sans", cellName.CellStyle.GetFont(wbSigned).FontName);
            Assert.Equal(14, cellName.CellStyle.GetFont(wbSigned).FontHeightInPoints);
            Assert.Equal(new byte[] { 255, 0, 0 }, ((XSSFFont)cellName.CellStyle.GetFont(wbSigned)).GetXSSFColor().RGB);
            ICell cellTime = sheetSigned.GetRow(1).GetCell(2);
            Assert.Equal("2026-12-10 16:00", cellTime.StringCellValue);
            Assert.Equal(14, cellTime.CellStyle.GetFont(wbSigned).FontHeightInPoints);
            Assert.Equal(HorizontalAlignment.General, sheetSigned.GetRow(0).GetCell(0).CellStyle.Alignment);
            Assert.Equal("李四", sheetSigned.GetRow(1).GetCell(5).StringCellValue);
            Assert.NotEqual(20, sheetSigned.GetRow(1).GetCell(5).CellStyle.GetFont(wbSigned).FontHeightInPoints);
            // Exactly one shape must be drawn, and it must be the picture.
            XSSFPicture pic = Assert.IsType<XSSFPicture>(Assert.Single(((XSSFDrawing)sheetSigned.DrawingPatriarch).GetShapes()));
            Assert.Equal(3, pic.ClientAnchor.Row1);
            Assert.Equal(3, pic.ClientAnchor.Col1);

            // Signing a path that was never created must throw a plain Exception whose message
            // carries the helper's failure prefix.
            Exception ex = Assert.Throws<Exception>(() => helper.Signature(new Dictionary<string, IList<BritezaObject>>
            {
                { _NewPathFile(".xlsx"), lstSignature },
            }));
            Assert.StartsWith("Excel签名失败:", ex.Message);
        }

        [Fact]
        public void ReadExcelInfo_ReadsChosenColumnsFromBeginRowUntilEmptyRow()
        {
            // Runs the same checks for HSSF (.xls) and XSSF (.xlsx).
            foreach (bool bXls in new[] { true, false })
            {
                IWorkbook workbook = bXls ? new HSSFWorkbook() : new XSSFWorkbook();
                ISheet sheet = workbook.CreateSheet("Sheet1");
                // A1 holds a title in row index 0, which the begin row 2 skips.
                sheet.CreateRow(0).CreateCell(0).SetCellValue("标题");
                IRow row = sheet.CreateRow(1);
                row.CreateCell(0).SetCellValue("甲");
                row.CreateCell(1).SetCellValue(12.5);
                ICell cellDate = row.CreateCell(2);
                // A date format is set so the cell reads back as a date. It is compared with
                // DateTime.ToString(), which uses the current culture.
                cellDate.SetCellValue(new DateTime(2026, 12, 10));
                cellDate.CellStyle = workbook.CreateCellStyle();
                cellDate.CellStyle.DataFormat = workbook.CreateDataFormat().GetFormat("yyyy-mm-dd");
                // Column D is not requested, so it must not appear as a property.
                row.CreateCell(3).SetCellValue("不读");
                row.CreateCell(4).SetCellFormula("A2&\"号\"");
                row.CreateCell(5).SetCellFormula("B2*2");
                // Evaluating the formulas caches their results in the file. E is A2 plus a suffix,
                // and F is 12.5 × 2 = 25.
                workbook.GetCreationHelper().CreateFormulaEvaluator().EvaluateAll();
                sheet.CreateRow(2).CreateCell(0).SetCellValue("乙");
                // Row index 3 (Excel row 4) is left out. Reading must stop there and return 2
                // rows, so the row after the gap is never read.
                sheet.CreateRow(4).CreateCell(0).SetCellValue("空行之后");
                string strPathFile = _NewPathFile(bXls ? ".xls" : ".xlsx");
                _Save(workbook, strPathFile);

                // Begin row 2 is 1-based. The first returned row reports *ExcelRow "2" and the
                // second reports "3".
                IList<BritezaObject> lstRow = new ExcelHelper().ReadExcelInfo(strPathFile, 2, new List<string> { "A", "B", "C", "E", "F" });

                Assert.Equal(2, lstRow.Count);
                Assert.Equal("甲", lstRow[0].GetPropVal("A"));
                Assert.Equal(12.5.ToString(), lstRow[0].GetPropVal("B"));
                Assert.Equal(new DateTime(2026, 12, 10).ToString(), lstRow[0].GetPropVal("C"));
                Assert.False(lstRow[0].IsPropDefine("D"));
                Assert.Equal("甲号", lstRow[0].GetPropVal("E"));
                Assert.Equal("25", lstRow[0].GetPropVal("F"));
                Assert.Equal("2", lstRow[0].GetPropVal("*ExcelRow"));
                Assert.Equal("乙", lstRow[1].GetPropVal("A"));
                Assert.Equal("3", lstRow[1].GetPropVal("*ExcelRow"));
            }
        }
    }
}
