/*
 * Opens workbooks with NPOI and converts between Excel cell notation and indices. OpenFile lets
 * WorkbookFactory choose the .xls or .xlsx model and closes the stream after loading, so saving
 * needs a separate write of the file. The conversion helpers use 1-based rows and columns, while
 * Excel_GetCellEdge gives 0-based bounds with an exclusive end, in the form NPOI anchors expect.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using NPOI.SS.UserModel;
using NPOI.SS.Util;

namespace Briteza.Integration.Office_NPOI
{
    public class NPOIHelper
    {
        public static IWorkbook OpenFile(string _strPathFile)
        {
            // The stream is opened read-only and closed right after the workbook has been loaded
            // into memory.
            FileStream fs = new FileStream(_strPathFile, FileMode.Open, FileAccess.Read);
            //IWorkbook - HSSFWorkbook（xls） XSSFWorkbook(xlsx)
            IWorkbook workbook = WorkbookFactory.Create(fs);
            fs.Close();
            return workbook;
        }

        #region Excel辅助函数
        /// <summary> 
        /// 字母转数字 
        /// </summary> 
        /// <param name="column">将列名转换成列号 大小写均可</param> 
        /// <returns>从1开始的列号，无效的列名报异常</returns> 
        public static int Excel_ColumnToIndex(string column)
        {
            if (!Regex.IsMatch(column.ToUpper(), @"[A-Z]+"))
            {
                throw new Exception("字母转列序号，存在不合法字符:" + column);
            }
            int index = 0;
            char[] chars = column.ToUpper().ToCharArray();
            for (int i = 0; i < chars.Length; i++)
            {
                // Same base-26 sum as in ExcelHelper: "ZZ" gives 26*26 + 26 = 702.
                index += (chars[i] - 'A' + 1) * (int)Math.Pow(26, chars.Length - i - 1);
            }
            return index;
        }
        /// <summary> 
        /// 索引数字转字母 
        /// </summary> 
        /// <param name="index">从1开始的列号</param> 
        /// <returns></returns> 
        public static string Excel_IndexToColumn(int index)
        {
            if (index <= 0)
            {
                throw new Exception("Invalid parameter");
            }
            // For 27: index 26 gives "A" with 1 left over, then the extra decrement leaves 0,
            // which gives "A" again, so the result is "AA".
            index--;
            string column = string.Empty;
            do
            {
                if (column.Length > 0)
                {
                    index--;
                }
                column = ((char)(index % 26 + 'A')).ToString() + column;
                index = (index - index % 26) / 26;
            } while (index > 0);

            return column;
        }
        /// <summary> 
        /// 从Excel的具体单元格，如B3，转换成行列索引。异常报异常
        /// </summary> 
        /// <param name="_strPos">具体单元格，如B3</param> 
        /// <param name="_nRowIndex">行索引</param> 
        /// <param name="_nColIndex">列索引</param> 
        public static void Excel_ConvertPos2RowCol(string _strPos, out int _nRowIndex, out int _nColIndex)
        {
            string strRow = "";
            string strCol = "";
            // Scans from the end, collecting trailing digits until the first non-digit. "b3" gives
            // row 3 and column 2. Text with no digits leaves strRow empty, so int.Parse throws,
            // and row 0 as in "B0" is rejected below.
            for (int i = _strPos.Length - 1; i >= 0; --i)
            {
                if ('0' <= _strPos[i] && _strPos[i] <= '9')
                {
                    strRow = _strPos[i] + strRow;
                }
                else
                {
                    strCol = _strPos.Substring(0, i + 1);
                    break;
                }
            }

            _nRowIndex = int.Parse(strRow);
            _nColIndex = Excel_ColumnToIndex(strCol);

            if (_nRowIndex <= 0 || _nColIndex <= 0)
            {
                throw new Exception("不合法的坐标位置!位置:" + _strPos);
            }
        }
        /// <summary> 
        /// 获取单元格所在合并区域的范围。异常报异常
        /// </summary> 
        /// <param name="_sheet">cell的sheet的引用</param> 
        /// <param name="_cell">被获取范围的cell的引用</param> 
        /// <param name="_nLTRowIndex">获取范围的左上单元格的行索引</param> 
        public static void Excel_GetCellEdge(ISheet _sheet, ICell _cell, out int _rangeIndex,
            out int _nLTRowIndex, out int _nLTColIndex, out int _nRBRowIndex, out int _nRBColIndex)
        {
            _rangeIndex = -1;
            _nLTRowIndex = _cell.RowIndex;
            _nLTColIndex = _cell.ColumnIndex;
            _nRBRowIndex = _cell.RowIndex + 1;
            _nRBColIndex = _cell.ColumnIndex + 1;

            if (_cell.IsMergedCell)
            {
                int nMergedRegionCount = _sheet.NumMergedRegions;
                for (int i = 0; i < nMergedRegionCount; ++i)
                {
                    CellRangeAddress range = _sheet.GetMergedRegion(i);
                    if (range.IsInRange(_cell.RowIndex, _cell.ColumnIndex))
                    {
                        _rangeIndex = i;
                        _nLTRowIndex = range.FirstRow;
                        _nLTColIndex = range.FirstColumn;
                        _nRBRowIndex = range.LastRow + 1;
                        _nRBColIndex = range.LastColumn + 1;
                        break;
                    }
                }
            }
        }
        #endregion
    }
}
