using System;
using System.Collections;

namespace PAConfig
{
    static class EnumerableExtensions
    {
        /// <summary>
        /// Runs the action and then disposes the resource only if it implements IDisposable.
        /// Disposal happens even when the action throws or is null.
        /// </summary>
        public static void DynamicUsing(object resource, Action action)
        {
            try
            {
                if (action == null) return;
                action();
            }
            finally
            {
                (resource as IDisposable)?.Dispose();
            }
        }

        /// <summary>
        /// This is equivalent to the Count() extension but avoids another enumerator if possible
        /// Useful since this call is done so often.
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public static int Count(this IEnumerable source)
        {
            // If the source IS an ICollection just return its Count
            if (source is ICollection c)
            {
                return c.Count;
            }

            int count = 0;
            // Non-generic IEnumerator is not IDisposable, so the using statement cannot be
            // applied. DynamicUsing still disposes enumerators that implement it.
            var resource = source.GetEnumerator();
            DynamicUsing(resource, () =>
            {
                while (resource.MoveNext())
                {
                    count++;
                }
            });

            // Empty sequences yield 0. A null source throws when GetEnumerator is called.
            return count;
        }

        /// <summary>
        /// Substitute for the linq first in a highly performant form that returns null if the collection is empty.
        /// The regular linq first function throws an execption in such cases.
        /// </summary>
        /// <param name="source">The collection</param>
        /// <returns></returns>
        public static object GetFirst(this IEnumerable source)
        {
            // IList sources are indexed directly; any other enumerable is enumerated for its first
            // item. A null source gives null too, and a null first element is indistinguishable
            // from an empty sequence.
            if (source is IList list && list.Count > 0)
            {
                return list[0];
            }

            object first = null;
            if (source == null)
            {
                return first;
            }

            var resource = source.GetEnumerator();
            DynamicUsing(resource, () =>
            {
                if (resource.MoveNext())
                {
                    first = resource.Current;
                }
            });

            return first;
        }
    }
}
