/*
 * Marks which GetPaging query a PagingInput condition filters.
 */
namespace ELROLIN.Core.Domain
{
    /// <summary>
    /// 分页查询条件的用途
    /// </summary>
    public enum EnumPagingInputWhereType
    {
        分页,
        总行数,
        统计数据
    }
}
