/*
 * Describes one paged query for GetPaging. It holds raw SQL fragments for columns, tables and
 * sort, the page position and size, and a list of conditions, each tagged with the query it
 * applies to. AddWhere appends to that list. GetWhere joins the SQL of one tag, and GetWhereParams
 * merges the parameters of the tags asked for, so callers add conditions first and read them back
 * when composing the SQL.
 */
namespace ELROLIN.Core.Domain
{
    public class PagingInput
    {
        /// <summary>
        /// Kept in insertion order and never deduplicated, so a condition added twice appears
        /// twice.
        /// </summary>
        private readonly List<(EnumPagingInputWhereType Type, string Where, Dictionary<string, object>? Params)> wheres = new();

        /// <summary>
        /// 查询的列
        /// </summary>
        public string PagingFields { get; set; } = "*";
        /// <summary>
        /// 查询的表
        /// </summary>
        public string Tables { get; set; }
        /// <summary>
        /// 统计总行数的表，为空时使用Tables
        /// </summary>
        public string? CountTables { get; set; }
        /// <summary>
        /// 统计数据的列，为空时不统计
        /// </summary>
        public string? SummaryFields { get; set; }
        /// <summary>
        /// 统计数据的表，为空时使用Tables
        /// </summary>
        public string? SummaryTables { get; set; }
        /// <summary>
        /// 完整的排序语句，如 "ORDER BY Id DESC"
        /// </summary>
        public string? Sort { get; set; }
        public bool IsPaging { get; set; } = true;
        /// <summary>
        /// 页码，从0开始
        /// </summary>
        public int PageIndex { get; set; }
        public int PageSize { get; set; } = 20;

        /// <summary>
        /// 添加一个查询条件及其参数
        /// </summary>
        public void AddWhere(EnumPagingInputWhereType type, string where, Dictionary<string, object>? parameters = null)
        {
            wheres.Add((type, where, parameters));
        }

        /// <summary>
        /// 返回该用途的条件，形如 " AND ..."，没有时返回空字符串
        /// </summary>
        public string GetWhere(EnumPagingInputWhereType type)
        {
            // Example: conditions "Age > @MinAge" and "Age < 9" under 分页 give " AND Age > @MinAge
            // AND Age < 9".
            return string.Concat(wheres.Where(w => w.Type == type).Select(w => " AND " + w.Where));
        }

        /// <summary>
        /// 返回这些用途的条件参数
        /// </summary>
        public Dictionary<string, object> GetWhereParams(params EnumPagingInputWhereType[] types)
        {
            var result = new Dictionary<string, object>();
            foreach (var where in wheres.Where(w => types.Contains(w.Type) && w.Params != null))
            {
                foreach (var item in where.Params!)
                {
                    // A key repeated across conditions keeps the value from the last one added.
                    result[item.Key] = item.Value;
                }
            }
            return result;
        }
    }
}
