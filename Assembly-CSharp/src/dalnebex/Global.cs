using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace dalnebex
{
    /// <summary>
    /// Helpers shared by the components: adding parts only where missing, and the groups that
    /// Group components mark.
    /// </summary>
    public static class Global
    {
        public static T AddComponentIfNotExisting<T>(GameObject target) where T : Component
        {
            var component = target.GetComponent<T>();
            return component != null ? component : target.AddComponent<T>();
        }

        /// <summary>
        /// The direct child of that name, made when there is none.
        /// </summary>
        public static GameObject AddGameObjectIfNotExisting(string name, GameObject parent)
        {
            var child = parent.transform.Find(name);
            if (child != null)
                return child.gameObject;
            var created = new GameObject(name);
            created.transform.SetParent(parent.transform, false);
            return created;
        }

        /// <summary>
        /// Every object in the scene, active or not, that carries the group.
        /// </summary>
        public static List<GameObject> GetAllWithGroup(string group)
        {
            return Object.FindObjectsByType<Group>(FindObjectsInactive.Include, FindObjectsSortMode.None)
                .Where(g => g.GroupName == group)
                .Select(g => g.gameObject)
                .Distinct()
                .ToList();
        }

        /// <summary>
        /// The names of all groups in the scene, sorted.
        /// </summary>
        public static List<string> GetGroups()
        {
            return Object.FindObjectsByType<Group>(FindObjectsInactive.Include, FindObjectsSortMode.None)
                .Select(g => g.GroupName)
                .Distinct()
                .OrderBy(n => n)
                .ToList();
        }
    }
}
