/*
 * Static registry that maps a type to one IContainerItem, keyed by the generic argument at the
 * call site rather than the item's ItemType. Add logs an error and keeps the old item on a
 * duplicate, while AddOrReplace overwrites. Both Get overloads return the stored item, or else
 * null with an error or a caller default with a warning. Remove only drops the entry. Clear
 * disposes every stored item before emptying the map.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Container
{
    public static class ContainerManager
    {
        private static readonly Dictionary<Type, IContainerItem> containerItems = new Dictionary<Type, IContainerItem>();

        public static void Add<T>(T service) where T : IContainerItem
        {
            // The key is the static type, so Add<IFoo>(x) and Add<Foo>(x) make two separate
            // entries.
            var type = typeof(T);

            if (containerItems.ContainsKey(type))
            {
                Debug.LogError($"Failed add new item (type={type}, obj={service}) to the container due to services (type={type}, obj={containerItems[type]}) already exist.");
                return;
            }
            containerItems.Add(type, service);
        }

        public static void AddOrReplace<T>(T service) where T : IContainerItem
        {
            var type = typeof(T);

            if (containerItems.ContainsKey(type))
            {
                // The replaced item is dropped without being disposed.
                containerItems.Remove(type);
            }
            containerItems.Add(type, service);
        }

        public static T Get<T>() where T : class, IContainerItem
        {
            var type = typeof(T);

            if (containerItems.ContainsKey(type))
            {
                return containerItems[type] as T;
            }
            Debug.LogError($"Container item {type} isn't exist in the container.");

            return default;
        }

        public static T Get<T>(T defaultService) where T : class, IContainerItem
        {
            var type = typeof(T);

            if (containerItems.ContainsKey(type))
            {
                return containerItems[type] as T;
            }
            Debug.LogWarning($"Container item {type} isn't exist in the container.");

            return defaultService;
        }

        public static bool Contains(Type type) => containerItems.ContainsKey(type);

        public static bool Contains<T>() where T : IContainerItem => containerItems.ContainsKey(typeof(T));

        public static void Remove<T>() where T : IContainerItem
        {
            var type = typeof(T);

            if (containerItems.ContainsKey(type))
            {
                // The removed item is not disposed, unlike in Clear.
                containerItems.Remove(type);
            }
        }

        public static void Clear()
        {
            // Values are copied with ToList before the loop, and null entries are skipped by the
            // null-conditional call.
            containerItems.Values.ToList().ForEach(containerItem => containerItem?.Dispose());
            containerItems.Clear();
        }
    }
}
