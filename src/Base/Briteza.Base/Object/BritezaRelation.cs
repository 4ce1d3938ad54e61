namespace Briteza.Base.Object
{
    /// <summary>
    /// 关系对象
    /// </summary>
    public class BritezaRelation : BritezaObject
    {
        /// <summary>
        /// 关系类型，与反写配置的MatchClass比较
        /// </summary>
        public string lType { get; set; }
    }
}
