using System.Collections.Generic;
using System.Linq;

using UnityEngine;

namespace Common.Extensions
{
    public static class Extensions
    {
        /// <summary>
        /// A random element, or default when the sequence is empty.
        /// </summary>
        public static T Random<T>(this IEnumerable<T> source)
        {
            var items = source.ToList();
            if (items.Count == 0)
            {
                return default(T);
            }

            var index = Mathf.FloorToInt(UnityEngine.Random.Range(0f, items.Count));
            return items[Mathf.Min(index, items.Count - 1)];
        }

        /// <summary>
        /// -1 when the item is absent.
        /// </summary>
        public static int IndexOf<T>(this IEnumerable<T> source, T item)
        {
            var comparer = EqualityComparer<T>.Default;
            var index = 0;
            foreach (var element in source)
            {
                if (comparer.Equals(element, item))
                {
                    return index;
                }
                index++;
            }

            return -1;
        }

        /// <summary>
        /// Logs the name when the condition is false: as an error for LogType.Error, else as a
        /// message.
        /// </summary>
        public static void Check(this Object target, string name, bool condition, LogType logType)
        {
            if (condition)
            {
                return;
            }

            var message = string.Format("{0}: {1} is not set", target.name, name);
            if (logType == LogType.Error)
                Debug.LogError(message);
            else
                Debug.Log(message);
        }

        public static void ResetLocal(this Transform transform)
        {
            transform.localPosition = Vector3.zero;
            transform.localRotation = Quaternion.identity;
            transform.localScale = Vector3.one;
        }

        /// <summary>
        /// The components of the object and its children, inactive ones included, that are a T
        /// (interfaces too).
        /// </summary>
        public static IEnumerable<T> GetGenericComponentsInChildren<T>(this GameObject gameObject)
        {
            return gameObject.GetComponentsInChildren<Component>(true).OfType<T>();
        }
    }
}
