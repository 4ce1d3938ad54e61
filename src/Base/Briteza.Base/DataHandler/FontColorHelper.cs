/*
 * Parses "name,size[,color]" into a point-sized Font and a Color. Empty or null input leaves both
 * refs unchanged.
 */
using System.Drawing;
using System.Globalization;

namespace Briteza.Base.DataHandler
{
    public class FontColorHelper
    {
        /// <summary>
        /// 解析字体颜色字符串，如"DejaVu Sans,12,Red"：字体名,字号(磅),颜色(名称或#RRGGBB，可省略)
        /// 空字符串不修改字体和颜色
        /// </summary>
        /// <param name="_strFontColor">字体颜色字符串</param>
        /// <param name="_font">解析出的字体</param>
        /// <param name="_color">解析出的颜色</param>
        public static void String2FontColor(string _strFontColor, ref Font _font, ref Color _color)
        {
            if (string.IsNullOrEmpty(_strFontColor))
            {
                return;
            }
            string[] arrPart = _strFontColor.Split(',');
            // The size is parsed with the invariant culture, so "12.5" means 12.5 points in any
            // locale.
            _font = new Font(arrPart[0].Trim(), float.Parse(arrPart[1].Trim(), CultureInfo.InvariantCulture), GraphicsUnit.Point);
            // With only two parts, as in "DejaVu Sans,20", the color ref keeps the value it came
            // in with.
            if (arrPart.Length > 2)
            {
                _color = ColorTranslator.FromHtml(arrPart[2].Trim());
            }
        }
    }
}
