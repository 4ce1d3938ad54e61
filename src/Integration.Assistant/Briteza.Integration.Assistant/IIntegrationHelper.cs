using System.Collections.Generic;
using Briteza.Base.Object;

namespace Briteza.Integration.Assistant
{
    /// <summary>
    /// 集成助手接口：文件的提取、反写、签名
    /// </summary>
    public interface IIntegrationHelper
    {
        /// <summary>
        /// 按提取配置从文件提取图节点
        /// </summary>
        IList<BritezaGraphNode> Extract(IList<string> _lstPathFile, IList<BritezaObject> _lstFileExtractCfg);

        /// <summary>
        /// 按反写配置把图节点的属性写入文件，键为文件路径
        /// </summary>
        void Write(Dictionary<string, IList<BritezaGraphNode>> _dicFileWriteInfo, IList<BritezaObject> _lstFileWriteCfg);

        /// <summary>
        /// 把签名信息写入文件，键为文件路径
        /// </summary>
        void Signature(Dictionary<string, IList<BritezaObject>> _dicFileSignatureInfo);

        /// <summary>
        /// 获取文件的全部标题或块位置
        /// </summary>
        IList<string> GetTitleAllBlock(string _strPathFile);
    }
}
