using UnityEngine;

namespace Scene
{
    /// <summary>
    /// What a scene file holds, written as code: objects under parents, with components.
    /// </summary>
    public static class SceneKit
    {
        public static GameObject Obj(string name, GameObject parent = null, Vector3 localPosition = default)
        {
            var go = new GameObject(name);
            if (parent != null)
                go.transform.SetParent(parent.transform, false);
            go.transform.localPosition = localPosition;
            return go;
        }

        public static T Add<T>(string name, GameObject parent = null, Vector3 localPosition = default) where T : Component
        {
            return Obj(name, parent, localPosition).AddComponent<T>();
        }
    }
}
