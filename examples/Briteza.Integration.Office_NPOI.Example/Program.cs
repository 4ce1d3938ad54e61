/*
 * Drives the integration helper through one workbook in three steps. It writes an order number to
 * a configured location, then signs the sheet with a name or a picture and the current time. Last,
 * it prints columns A to J of each row it reads back. Each step takes only the file path, so each
 * one reads what the step before it saved.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Briteza.Base.Object;
using Briteza.Integration.Assistant;

namespace Briteza.Integration.Office_NPOI.Example
{
    /// <summary>
    /// 示例：代替加载本类库的 Briteza 程序，对一个工作簿依次反写、签名并读出各行
    /// </summary>
    public class Program
    {
        public static int Main(string[] _arrArg)
        {
            // All six positional arguments are required. Any other count prints usage and returns
            // 1; a full run returns 0.
            if (_arrArg.Length != 6)
            {
                Console.WriteLine("用法: dotnet run --project examples/Briteza.Integration.Office_NPOI.Example -- <workbook.xls|xlsx> <writeLocation> <value> <nameLocation> <signer or picture file> <timeLocation>");
                return 1;
            }
            string strPathFile = _arrArg[0];
            IIntegrationHelper helper = new ExcelHelper();

            #region 反写
            // The type "Order" has to match the config's MatchClass, and MatchProp "No" chooses
            // which property value goes to WriteLocation.
            BritezaObject objOrder = new BritezaObject { type = "Order" };
            objOrder.SetPropVal("No", _arrArg[2]);
            BritezaObject objWriteCfg = new BritezaObject();
            objWriteCfg.SetPropVal("MatchClass", "Order");
            objWriteCfg.SetPropVal("MatchProp", "No");
            objWriteCfg.SetPropVal("WriteLocation", _arrArg[1]);
            helper.Write(new Dictionary<string, IList<BritezaGraphNode>>
            {
                { strPathFile, new List<BritezaGraphNode> { new BritezaGraphNode { entity = objOrder } } },
            }, new List<BritezaObject> { objWriteCfg });
            #endregion

            #region 签名：参数为已存在的文件时签名图片，否则签名人姓名
            BritezaObject objSignature = new BritezaObject();
            objSignature.SetPropVal("NameLocation", _arrArg[3]);
            objSignature.SetPropVal("TimeLocation", _arrArg[5]);
            objSignature.SetPropVal("TimeContent", DateTime.Now.ToString("yyyy-MM-dd HH:mm"));
            // If the argument is an existing file, it is signed as a picture. Any other text is
            // written as the signature content.
            objSignature.SetPropVal(File.Exists(_arrArg[4]) ? "*SignPicturePathFile" : "SignContent", _arrArg[4]);
            helper.Signature(new Dictionary<string, IList<BritezaObject>>
            {
                { strPathFile, new List<BritezaObject> { objSignature } },
            });
            #endregion

            #region 读取A到J列
            List<string> lstColName = new List<string>();
            // Excel_IndexToColumn is 1-based, so 1 to 10 gives A to J.
            for (int i = 1; i <= 10; i++)
            {
                lstColName.Add(NPOIHelper.Excel_IndexToColumn(i));
            }
            // The cast is needed because ReadExcelInfo is not part of IIntegrationHelper. Begin
            // row 1 is the first sheet row, and each row object keys its values by column letter.
            foreach (BritezaObject objRow in ((ExcelHelper)helper).ReadExcelInfo(strPathFile, 1, lstColName))
            {
                List<string> lstProp = new List<string>();
                foreach (KeyValuePair<string, string> kv in objRow.properties)
                {
                    lstProp.Add(kv.Key + "=" + kv.Value);
                }
                Console.WriteLine(string.Join(", ", lstProp));
            }
            #endregion
            return 0;
        }
    }
}
