/*
 * Turns a config flag into a bool. For example, "TRUE" and "1" give true, while "yes", "0", empty
 * and null give false.
 */
namespace Briteza.Base.DataHandler
{
    public class CommonFunction
    {
        /// <summary>
        /// 字符串转布尔："true"（不区分大小写）或"1"为真，其余（含空）为假
        /// </summary>
        public static bool ConvertToBool(string _strValue)
        {
            return string.Equals(_strValue, "true", System.StringComparison.OrdinalIgnoreCase) || _strValue == "1";
        }
    }
}
