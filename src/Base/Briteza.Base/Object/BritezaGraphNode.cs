namespace Briteza.Base.Object
{
    /// <summary>
    /// 图节点：实体或关系二者之一
    /// </summary>
    public class BritezaGraphNode
    {
        /// <summary>
        /// 实体
        /// </summary>
        public BritezaObject entity { get; set; }

        /// <summary>
        /// 关系
        /// </summary>
        public BritezaRelation relation { get; set; }
    }
}
