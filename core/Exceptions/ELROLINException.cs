/*
 * Library exception type; the tests expect it when the synchronous RunInTransaction is given an
 * async lambda.
 */
using ELROLIN.Core.Domain;

namespace ELROLIN.Core.Exceptions
{
    public class ELROLINException : Exception
    {
        public ELROLINException(string message) : base(message)
        {
        }

        public ELROLINException(string message, EnumStateCode code) : base(message)
        {
        }
    }
}
