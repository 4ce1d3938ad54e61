using System;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using NPOI.XSSF.UserModel;
using Xunit;

namespace Briteza.Integration.Office_NPOI.Tests
{
    public class NPOIHelperTests
    {
        [Fact]
        public void ColumnAndPositionConversions()
        {
            // Column letters are 1-based: A is 1, Z is 26 and AA is 27.
            Assert.Equal(27, NPOIHelper.Excel_ColumnToIndex("AA"));
            Assert.Equal("AA", NPOIHelper.Excel_IndexToColumn(27));

            int nRowIdx, nColIdx;
            // "B3" gives row 3 and column 2, both 1-based. "12" has no column letters and must
            // throw.
            NPOIHelper.Excel_ConvertPos2RowCol("B3", out nRowIdx, out nColIdx);
            Assert.Equal(3, nRowIdx);
            Assert.Equal(2, nColIdx);
            Assert.Throws<Exception>(() => NPOIHelper.Excel_ConvertPos2RowCol("12", out nRowIdx, out nColIdx));
        }

        [Fact]
        public void Excel_GetCellEdge_ReturnsMergedRegionOfCell()
        {
            ISheet sheet = new XSSFWorkbook().CreateSheet("Sheet1");
            sheet.AddMergedRegion(new CellRangeAddress(0, 1, 0, 0));
            sheet.AddMergedRegion(new CellRangeAddress(1, 3, 1, 2));
            ICell cell = sheet.CreateRow(3).CreateCell(2);

            int nRangeIdx, nLTR, nLTC, nRBR, nRBC;
            NPOIHelper.Excel_GetCellEdge(sheet, cell, out nRangeIdx, out nLTR, out nLTC, out nRBR, out nRBC);

            // C4 (0-based row 3, column 2) lies in the second merged region, B2:C4, at list index
            // 1. Its top-left comes back as the 0-based (1,1), and its bottom-right as one past
            // the last row and column, (4,3).
            Assert.Equal(new[] { 1, 1, 1, 4, 3 }, new[] { nRangeIdx, nLTR, nLTC, nRBR, nRBC });
        }
    }
}
