/*
 * Result shape of GetPaging: status fields plus a PagingData holding the requested page as a
 * DataTable, the total row count, and summary rows when they are requested.
 */
using System.Data;

namespace ELROLIN.Core.Domain
{
    public class PagingCallResult
    {
        public EnumStateCode Code { get; set; }
        public string Message { get; set; }
        public bool Success { get; set; }
        public PagingData Data { get; set; }
    }

    public class PagingData
    {
        /// <summary>
        /// 当前页数据
        /// </summary>
        public DataTable pageData { get; set; }
        /// <summary>
        /// 统计数据
        /// </summary>
        public DataTable? totalData { get; set; }
        /// <summary>
        /// 总行数
        /// </summary>
        public int totalRow { get; set; }
    }
}
