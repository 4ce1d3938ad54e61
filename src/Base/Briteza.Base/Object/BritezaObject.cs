/*
 * A typed bag of string properties. GetPropVal returns "" both for a missing name and for one set
 * to "", so only IsPropDefine tells the two apart.
 */
using System.Collections.Generic;

namespace Briteza.Base.Object
{
    /// <summary>
    /// 通用对象：类型加属性表
    /// </summary>
    public class BritezaObject
    {
        /// <summary>
        /// 对象类型
        /// </summary>
        public string type { get; set; }

        /// <summary>
        /// 属性表：属性名-属性值
        /// </summary>
        public Dictionary<string, string> properties { get; set; } = new Dictionary<string, string>();

        /// <summary>
        /// 设置属性值，已存在则覆盖
        /// </summary>
        public void SetPropVal(string _strName, string _strValue)
        {
            // The indexer assignment adds or replaces, so setting the same name twice keeps the
            // last value.
            properties[_strName] = _strValue;
        }

        /// <summary>
        /// 获取属性值，未定义返回空字符串
        /// </summary>
        public string GetPropVal(string _strName)
        {
            string strValue;
            return properties.TryGetValue(_strName, out strValue) ? strValue : "";
        }

        /// <summary>
        /// 属性是否已定义
        /// </summary>
        public bool IsPropDefine(string _strName)
        {
            return properties.ContainsKey(_strName);
        }
    }
}
