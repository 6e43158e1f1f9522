/*
 * Result codes numbered like HTTP 200 and 500, each labelled through Description.
 */
using System.ComponentModel;

namespace ELROLIN.Core.Domain
{
    public enum EnumStateCode
    {
        [Description("成功")]
        OK = 200,
        [Description("服务器错误")]
        ServerError = 500
    }
}
