/*
 * Calls action once per consecutive slice of the list.
 */
namespace ELROLIN.Core.Extensions
{
    public static class ListExtension
    {
        /// <summary>
        /// 按size分批遍历，action参数为(页码, 总页数, 当前批次)
        /// </summary>
        public static void ForEachSplitRange<T>(this List<T> list, int size, Action<int, int, List<T>> action)
        {
            // For 7 items and size 3, (7 + 3 - 1) / 3 = 3 batches of 3, 3 and 1; an empty list
            // gives none.
            var pageCount = (list.Count + size - 1) / size;
            for (var pageIndex = 0; pageIndex < pageCount; pageIndex++)
            {
                action(pageIndex, pageCount, list.GetRange(pageIndex * size, Math.Min(size, list.Count - pageIndex * size)));
            }
        }
    }
}
