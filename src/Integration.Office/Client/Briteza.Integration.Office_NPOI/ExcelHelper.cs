/*
 * Writes values and signatures into Excel workbooks through NPOI, and reads chosen columns of the
 * first sheet into row objects. Write and Signature loop over files. Each turns its input into one
 * BritezaObject whose property names are cell positions and whose values are text or picture
 * paths, then passes it to _SaveCellInfo. _SaveCellInfo opens the workbook, resolves each position
 * to sheets and cells, writes text or embeds a picture sized to the cell or merged region, and
 * then overwrites the file. ReadExcelInfo opens its file separately and turns numeric, date,
 * formula and other cells into text, while extraction and block listing throw.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text.RegularExpressions;
using Briteza.Base.DataHandler;
using Briteza.Base.Object;
using Briteza.Integration.Assistant;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;

namespace Briteza.Integration.Office_NPOI
{
    /// <summary>
    /// Has no fields, so every call opens the workbook it works on afresh and nothing is kept
    /// between calls.
    /// </summary>
    public class ExcelHelper : IIntegrationHelper
    {
        /// <summary>
        /// Always throws, whatever the arguments.
        /// </summary>
        public IList<BritezaGraphNode> Extract(IList<string> _lstPathFile, IList<BritezaObject> _lstFileExtractCfg)
        {
            throw new Exception("Excel不支持提取!");
        }

        /// <summary>
        /// Each key is a file path, and the same configuration list applies to every file. Files
        /// are saved one after another, so an exception on one file leaves the earlier files
        /// already rewritten.
        /// </summary>
        public void Write(Dictionary<string, IList<BritezaGraphNode>> _dicFileWriteInfo, IList<BritezaObject> _lstFileWriteCfg)
        {
            foreach (KeyValuePair<string, IList<BritezaGraphNode>> kv in _dicFileWriteInfo)
            {
                _WriteSingle(kv.Key, kv.Value, _lstFileWriteCfg);
            }
        }

        /// <summary>
        /// Each key is a file path with its own signature list. A failure on one file stops the
        /// loop, and files handled before it stay saved.
        /// </summary>
        public void Signature(Dictionary<string, IList<BritezaObject>> _dicFileSignatureInfo)
        {
            foreach (KeyValuePair<string, IList<BritezaObject>> kv in _dicFileSignatureInfo)
            {
                _SignatureSingle(kv.Key, kv.Value);
            }
        }

        /// <summary>
        /// Always throws; the message says that any cell can be set up for signing or write-back.
        /// </summary>
        public IList<string> GetTitleAllBlock(string _strPathFile)
        {
            throw new Exception("Excel不支持获取标题或块位置（excel单元格都可以配置签名或反写）");
        }

        /// <summary>
        /// Reads rows of the first sheet from the 1-based _nBeginRow, for the listed column letters
        /// such as "A" and "C". Each row becomes a BritezaObject keyed by column letter, plus
        /// "*ExcelRow" holding the row number as Excel shows it. Reading stops at the first missing
        /// or empty row, or at the first row where no listed cell gives text.
        /// </summary>
        public IList<BritezaObject> ReadExcelInfo(string _strPathFile, int _nBeginRow, IList<string> _lstReadColName)
        {
            IList<BritezaObject> lstRow = new List<BritezaObject>();

            IWorkbook workbook = NPOIHelper.OpenFile(_strPathFile);
            if (workbook.NumberOfSheets == 0)
            {
                return lstRow;
            }
            ISheet sheet = workbook.GetSheetAt(0);

            // LastRowNum is 0-based, so adding 1 gives a count. The cap means that a sheet whose
            // rows reach index 9999 is read only through index 4999.
            int rowCount = sheet.LastRowNum + 1;
            rowCount = Math.Min(rowCount, 5000);

            // _nBeginRow is 1-based, so 1 is subtracted: a value of 3 starts at index 2 unless the
            // sheet's first row comes later.
            for (int i = Math.Max(sheet.FirstRowNum, _nBeginRow - 1); i < rowCount; i++)
            {
                IRow xlsRow = sheet.GetRow(i);
                if (xlsRow == null || xlsRow.Cells.Count == 0)
                {
                    // A gap ends the read instead of being skipped, so rows after an empty row are
                    // never returned.
                    break;
                }

                BritezaObject curRow = new BritezaObject();
                foreach (string strColName in _lstReadColName)
                {
                    // _ColumnToIndex is 1-based ("C" gives 3) while GetCell is 0-based, hence the
                    // -1 on the next line.
                    int nColIdx = _ColumnToIndex(strColName);
                    ICell tmpCell = xlsRow.GetCell(nColIdx - 1);
                    if (tmpCell == null)
                    {
                        // A missing cell just leaves that column out of the row object.
                        continue;
                    }
                    string strValue = "";
                    if (tmpCell.CellType == CellType.Numeric)
                    {
                        // Dates are stored as numbers, so the cell format decides whether the text
                        // is a DateTime or a plain number.
                        if (DateUtil.IsCellDateFormatted(tmpCell))
                        {
                            strValue = tmpCell.DateCellValue.ToString();
                        }
                        else
                        {
                            strValue = tmpCell.NumericCellValue.ToString();
                        }
                    }
                    else if (tmpCell.CellType == CellType.Blank)
                    {
                    }
                    else if (tmpCell.CellType == CellType.Formula)
                    {
                        // For .xls workbooks the formula is evaluated now. For other workbooks the
                        // result cached in the file is read instead.
                        if (workbook.GetType().ToString() == "NPOI.HSSF.UserModel.HSSFWorkbook")
                        {
                            HSSFFormulaEvaluator eva = new HSSFFormulaEvaluator(workbook);
                            CellValue objCellValue = eva.Evaluate(tmpCell);
                            strValue = objCellValue.CellType == CellType.Numeric ? objCellValue.NumberValue.ToString() : objCellValue.StringValue;
                        }
                        else if (tmpCell.CachedFormulaResultType == CellType.String)
                        {
                            strValue = tmpCell.StringCellValue;
                        }
                        else
                        {
                            strValue = tmpCell.NumericCellValue.ToString();
                        }
                    }
                    else
                    {
                        // Every remaining cell type is read through StringCellValue.
                        strValue = tmpCell.StringCellValue;
                    }

                    // Empty text is not stored, so blank cells do not count toward keeping the
                    // row.
                    if (!string.IsNullOrEmpty(strValue))
                    {
                        curRow.SetPropVal(strColName, strValue);
                    }
                }
                // A row in which no listed cell gave text ends the read, even if later rows hold
                // data.
                if (curRow.properties.Count == 0)
                {
                    break;
                }
                // i is 0-based, so adding 1 gives the row number as Excel shows it.
                curRow.SetPropVal("*ExcelRow", (i + 1).ToString());
                lstRow.Add(curRow);
            }

            return lstRow;
        }

        #region 静态函数
        /// <summary>
        /// Maps write locations to values. For each configuration entry with MatchClass, MatchProp
        /// and WriteLocation all set, it looks for the first node whose entity type, or else
        /// relation lType, equals MatchClass ignoring case. If that node defines MatchProp, its
        /// value is stored under WriteLocation.
        /// </summary>
        private static BritezaObject _ConvertWriteInfo2CellInfo(IList<BritezaGraphNode> _lstNodeWriteInfo, IList<BritezaObject> _lstFileWriteCfg)
        {
            BritezaObject objCellInfo = new BritezaObject();
            foreach (BritezaObject curWriteCfg in _lstFileWriteCfg)
            {
                string strMatchClass = curWriteCfg.GetPropVal("MatchClass");
                string strMatchProp = curWriteCfg.GetPropVal("MatchProp");
                string strWriteLocation = curWriteCfg.GetPropVal("WriteLocation");

                if (string.IsNullOrEmpty(strMatchClass) ||
                    string.IsNullOrEmpty(strMatchProp) ||
                    string.IsNullOrEmpty(strWriteLocation))
                {
                    continue;
                }

                string strValue = "";
                bool bIsMatch = false;
                foreach (BritezaGraphNode curInfo in _lstNodeWriteInfo)
                {
                    if (curInfo.entity != null &&
                        string.Equals(strMatchClass, curInfo.entity.type, StringComparison.CurrentCultureIgnoreCase))
                    {
                        // The search ends at the first node of the matching class, even when that
                        // node lacks the property; a later node that defines it is never looked
                        // at, and nothing is written for this entry.
                        if (!curInfo.entity.IsPropDefine(strMatchProp))
                            break;
                        bIsMatch = true;
                        strValue = curInfo.entity.GetPropVal(strMatchProp);
                        break;
                    }
                    else if (curInfo.relation != null &&
                             string.Equals(strMatchClass, curInfo.relation.lType, StringComparison.CurrentCultureIgnoreCase))
                    {
                        if (!curInfo.relation.IsPropDefine(strMatchProp))
                            break;
                        bIsMatch = true;
                        strValue = curInfo.relation.GetPropVal(strMatchProp);
                        break;
                    }
                }

                if (bIsMatch)
                {
                    objCellInfo.SetPropVal(strWriteLocation, strValue);
                }
            }
            return objCellInfo;
        }

        /// <summary>
        /// An empty configuration list leaves the file untouched. Otherwise the file is rewritten
        /// even when no entry matched. The null font and colour maps mean that written text cells
        /// keep their existing style.
        /// </summary>
        private void _WriteSingle(string _strPathFile, IList<BritezaGraphNode> _lstWriteInfo, IList<BritezaObject> _lstFileWriteCfg)
        {
            if (_lstFileWriteCfg.Count == 0)
            { return; }

            BritezaObject objCellInfo = _ConvertWriteInfo2CellInfo(_lstWriteInfo, _lstFileWriteCfg);
            _SaveCellInfo(_strPathFile, objCellInfo, null, null);
        }

        /// <summary>
        /// A signature entry may name a name cell and a time cell. The name cell receives the
        /// "*SignPicturePathFile" value when that property is defined, and SignContent otherwise;
        /// _SaveCellInfo embeds any value that names an existing file as a picture. Positions are
        /// lower-cased so that the same text keys both the cell map and the font and colour maps.
        /// </summary>
        private void _SignatureSingle(string _strPathFile, IList<BritezaObject> _lstSignature)
        {
            try
            {
                Dictionary<string, Font> dicCellFont = new Dictionary<string, Font>();
                Dictionary<string, Color> dicCellColor = new Dictionary<string, Color>();
                BritezaObject objCellInfo = new BritezaObject();
                foreach (BritezaObject curSignature in _lstSignature)
                {
                    string strNameCell = curSignature.GetPropVal("NameLocation").ToLower();
                    string strTimeCell = curSignature.GetPropVal("TimeLocation").ToLower();
                    // When UseTemplateFont is true, the cell keeps the template's font. Otherwise
                    // the "Font" string is parsed into a font and a colour, and the colour
                    // defaults to black.
                    bool bUseTemplateFont = CommonFunction.ConvertToBool(curSignature.GetPropVal("UseTemplateFont"));
                    Font tmpFont = null;
                    Color tmpColor = Color.Black;
                    FontColorHelper.String2FontColor(curSignature.GetPropVal("Font"), ref tmpFont, ref tmpColor);
                    if (!string.IsNullOrEmpty(strNameCell))
                    {
                        if(curSignature.IsPropDefine("*SignPicturePathFile"))
                        {
                            objCellInfo.SetPropVal(strNameCell, curSignature.GetPropVal("*SignPicturePathFile"));
                        }
                        else
                        {
                            objCellInfo.SetPropVal(strNameCell, curSignature.GetPropVal("SignContent"));
                        }
                        
                        if (bUseTemplateFont == false && tmpFont != null)
                        {
                            // The first signature that claims a cell fixes its font and colour,
                            // and later signatures for the same cell change only its value.
                            if (!dicCellFont.ContainsKey(strNameCell))
                            {
                                dicCellFont.Add(strNameCell, tmpFont);
                            }
                            if (!dicCellColor.ContainsKey(strNameCell))
                            {
                                dicCellColor.Add(strNameCell, tmpColor);
                            }
                        }
                    }

                    if (!string.IsNullOrEmpty(strTimeCell))
                    {
                        objCellInfo.SetPropVal(strTimeCell, curSignature.GetPropVal("TimeContent"));

                        if (bUseTemplateFont == false && tmpFont != null)
                        {
                            if (!dicCellFont.ContainsKey(strTimeCell))
                            {
                                dicCellFont.Add(strTimeCell, tmpFont);
                            }
                            if (!dicCellColor.ContainsKey(strTimeCell))
                            {
                                dicCellColor.Add(strTimeCell, tmpColor);
                            }
                        }
                    }
                }

                _SaveCellInfo(_strPathFile, objCellInfo, dicCellFont, dicCellColor);
            }
            catch (Exception e)
            {
                // The new exception carries only the message text of the original error.
                throw new Exception("Excel签名失败:" + e.Message);
            }
        }

        private static void _SaveCellInfo(string _strPathFile, BritezaObject _objCellInfo, Dictionary<string, Font> _dicCellFont, Dictionary<string, Color> _dicCellColor)
        {
            //修改文件：采用覆盖文件原始流的方式，https://github.com/tonyqus/npoi/issues/122
            //否则word插入excel对象，编辑时，对excel的操作不会真正覆盖word内部的excel文件
            IWorkbook workbook = NPOIHelper.OpenFile(_strPathFile);

            // The sheets are collected once, so that a position with no sheet name can be written
            // to every sheet.
            IList<ISheet> lstAllSheet = new List<ISheet>();
            for (int i = 0; i < workbook.NumberOfSheets; i++)
            {
                lstAllSheet.Add(workbook.GetSheetAt(i));
            }

            foreach (KeyValuePair<string, string> kv in _objCellInfo.properties)
            {
                string strPos = kv.Key;
                // Full-width and ASCII colons, semicolons and commas all separate the sheet name
                // from the cell, so "Sheet1:B3" and "Sheet1，B3" both give two parts. A single part
                // is a bare cell or a defined name. With three or more parts, strPos keeps the
                // whole key, and only a defined name with that text can match.
                string[] arrPos = strPos.Replace('；', ';').Replace('：', ';').Replace(':', ';')
                    .Replace('，', ';').Replace(',', ';')
                    .Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
                if (arrPos.Length == 2)
                {
                    strPos = arrPos[1];
                }
                else if (arrPos.Length == 1)
                {
                    strPos = arrPos[0];
                }

                #region 校验配置是否有效-获取执行Sheet页
                IList<ISheet> lstWriteSheet = null;
                // A defined name wins over everything else. A name referring to Sheet1!$B$3 gives
                // sheet Sheet1, and stripping the text before "!" and the "$" signs leaves
                // position B3.
                IName objExcelName = workbook.GetName(strPos);
                if (objExcelName != null)
                {
                    ISheet sheet = workbook.GetSheet(objExcelName.SheetName);
                    lstWriteSheet = new List<ISheet>();
                    lstWriteSheet.Add(sheet);

                    strPos = objExcelName.RefersToFormula;
                    int nFirstIdx = strPos.IndexOf('!') + 1;
                    strPos = strPos.Substring(nFirstIdx, strPos.Length - nFirstIdx);
                    strPos = strPos.Replace("$", "");
                }
                else if (arrPos.Length == 1)
                {
                    lstWriteSheet = lstAllSheet;
                }
                else if (arrPos.Length == 2)
                {
                    ISheet sheet = workbook.GetSheet(arrPos[0]);
                    if (sheet != null)
                    {
                        lstWriteSheet = new List<ISheet>();
                        lstWriteSheet.Add(sheet);
                    }
                }
                #endregion

                if (lstWriteSheet == null)
                {
                    continue;
                }

                foreach (ISheet sheet in lstWriteSheet)
                {
                    #region 校验配置是否有效-单元格获取
                    int nRowIdx, nColIdx;
                    // The position is 1-based, so subtract 1; rows and cells are created when
                    // absent, so writing to an empty area works.
                    NPOIHelper.Excel_ConvertPos2RowCol(strPos, out nRowIdx, out nColIdx);

                    IRow rowWrite = sheet.GetRow(nRowIdx - 1);
                    if (rowWrite == null)
                    {
                        rowWrite = sheet.CreateRow(nRowIdx - 1);
                    }

                    ICell cellWrite = rowWrite.GetCell(nColIdx - 1);
                    if (cellWrite == null)
                    {
                        cellWrite = rowWrite.CreateCell(nColIdx - 1);
                    }

                    int nLTR, nLTC, nRBR, nRBC, nRangeIdx;
                    // The bounds are 0-based with an exclusive end. For an unmerged cell they are
                    // the cell itself; otherwise they cover the merged region that holds it.
                    NPOIHelper.Excel_GetCellEdge(sheet, cellWrite, out nRangeIdx, out nLTR, out nLTC, out nRBR, out nRBC);
                    #endregion

                    // Any value that names an existing file is embedded as a picture instead of
                    // text, and the picture type passed is always JPEG.
                    if (File.Exists(kv.Value))
                    {
                        int nPicIdx = workbook.AddPicture(File.ReadAllBytes(kv.Value), PictureType.JPEG);
                        IDrawing patriarch = sheet.CreateDrawingPatriarch();
                        // The anchor spans the whole region; a merged region B3:C4 gives columns 1
                        // to 3 and rows 2 to 4.
                        IClientAnchor anchor = patriarch.CreateAnchor(0, 0, 0, 0, nLTC, nLTR, nRBC, nRBR);
                        IPicture pic = patriarch.CreatePicture(anchor, nPicIdx);

                        #region 保持图片大小
                        // The column widths in pixels and the row heights in points of the region
                        // are summed, and each sum is divided by the picture's size. The smaller
                        // ratio keeps the aspect ratio: a region of 200 by 60 and a picture of 400
                        // by 100 give 0.5 and 0.6, so 0.5 is used.
                        Size szOrigin = pic.GetImageDimension();
                        double dWidth = 0;
                        double dHeight = 0;
                        for (int i = nLTC; i < nRBC; i++)
                        {
                            dWidth += sheet.GetColumnWidthInPixels(i);
                        }
                        for (int i = nLTR; i < nRBR; i++)
                        {
                            dHeight += sheet.GetRow(i).HeightInPoints;
                        }
                        double dRateW = dWidth / szOrigin.Width;
                        double dRateH = dHeight / szOrigin.Height;
                        double dRate = Math.Min(dRateW, dRateH);
                        // Resize() first restores the native size, and the second call then scales
                        // from that size.
                        pic.Resize();
                        pic.Resize(dRate, dRate);
                        #endregion
                    }
                    else
                    {
                        // The value is always stored as a string, even when it looks numeric.
                        cellWrite.SetCellValue(kv.Value);

                        #region 设置单元格样式
                        // A style and font are built for every text cell but attached only when a
                        // font or colour was set for this exact key. Otherwise the cell keeps its
                        // current style.
                        ICellStyle style = workbook.CreateCellStyle();
                        style.Alignment = HorizontalAlignment.Center;
                        style.VerticalAlignment = VerticalAlignment.Center;

                        IFont font = workbook.CreateFont();
                        font.FontHeightInPoints = 10;
                        bool bNeedReSetStyle = false;
                        if (_dicCellFont != null && _dicCellFont.ContainsKey(kv.Key))
                        {
                            font.FontName = _dicCellFont[kv.Key].Name;
                            font.FontHeightInPoints = _dicCellFont[kv.Key].SizeInPoints;
                            bNeedReSetStyle = true;
                        }
                        if (_dicCellColor != null && _dicCellColor.ContainsKey(kv.Key))
                        {
                            Color objColor = _dicCellColor[kv.Key];
                            // .xlsx fonts take RGB bytes directly, while .xls fonts hold only a
                            // palette index, so the closest palette colour is used.
                            if (font is XSSFFont)
                            {
                                ((XSSFFont)font).SetColor(new XSSFColor(new byte[] { objColor.R, objColor.G, objColor.B }));
                            }
                            else
                            {
                                font.Color = ((HSSFWorkbook)workbook).GetCustomPalette().FindSimilarColor(objColor.R, objColor.G, objColor.B).Indexed;
                            }
                            bNeedReSetStyle = true;
                        }
                        if (bNeedReSetStyle)
                        {
                            if (cellWrite.CellStyle != null)
                            {
                                //单元格样式可能为默认或共用样式，复制后再修改，避免影响其他单元格
                                style.CloneStyleFrom(cellWrite.CellStyle);
                                // Cloning copies the source alignment, so the centring is set
                                // again after the clone.
                                style.Alignment = HorizontalAlignment.Center;
                                style.VerticalAlignment = VerticalAlignment.Center;
                            }
                            style.SetFont(font);
                            cellWrite.CellStyle = style;
                        }
                        #endregion
                    }
                }
            }

            // The file is written only after all entries are processed, so an exception before
            // this point leaves the file on disk unchanged.
            using (FileStream fs = File.Create(_strPathFile))
            {
                workbook.Write(fs);
            }
        }

        /// <summary> 
        /// 字母转数字 
        /// </summary> 
        /// <param name="column">将列名转换成列号 大小写均可</param> 
        /// <returns>从1开始的列号，无效的列名报异常</returns> 
        private static int _ColumnToIndex(string column)
        {
            if (!Regex.IsMatch(column.ToUpper(), @"[A-Z]+"))
            {
                throw new Exception("Invalid parameter");
            }
            int index = 0;
            char[] chars = column.ToUpper().ToCharArray();
            for (int i = 0; i < chars.Length; i++)
            {
                // Base 26 with digits 1 to 26: "AB" gives 1*26 + 2 = 28.
                index += (chars[i] - 'A' + 1) * (int)Math.Pow(26, chars.Length - i - 1);
            }
            return index;
        }

        /// <summary> 
        /// 索引数字转字母 
        /// </summary> 
        /// <param name="index">从1开始的列号</param> 
        /// <returns></returns> 
        private static string _IndexToColumn(int index)
        {
            if (index <= 0)
            {
                throw new Exception("Invalid parameter");
            }
            // Works with 0-based digits and takes one extra off before each higher letter. For 28:
            // 27 gives "B" with 1 left over, then 0 gives "A", so the result is "AB".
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
        #endregion
    }
}
