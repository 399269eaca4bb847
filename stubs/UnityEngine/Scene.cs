// Stand-in for the Unity player loop: the scene's objects, cloning, destruction, level loads and frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class Scene
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Object> delayed = new List<Object>();
        /// <summary>Answers from outside services, delivered at the start of the next frame.</summary>
        internal static readonly List<Action> nextFrame = new List<Action>();

        internal static GameObject Find(string path)
        {
            bool rooted = path.StartsWith("/");
            string[] parts = path.TrimStart('/').Split('/');
            foreach (GameObject g in objects.ToArray())
            {
                if (!g || !g.activeInHierarchy || g.name != parts[0] || (rooted && g.transform.parent != null)) continue;
                Transform t = parts.Length == 1 ? g.transform : g.transform.Find(string.Join("/", parts.Skip(1)));
                if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
            }
            return null;
        }

        static IEnumerable<GameObject> Hierarchy(GameObject go)
        {
            yield return go;
            foreach (Transform c in go.transform.children.ToArray())
                foreach (GameObject g in Hierarchy(c.gameObject)) yield return g;
        }

        internal static void Wake(Component c)
        {
            if (!(c is MonoBehaviour mb) || c.gameObject.isAsset) return;
            if (!mb.awoken) { mb.awoken = true; Messages.Invoke(mb, "Awake", new object[0]); }
            if (mb && mb.enabled && mb.gameObject.activeInHierarchy) Messages.Invoke(mb, "OnEnable", new object[0]);
        }

        internal static void ActivationChanged(GameObject go, bool nowActive)
        {
            foreach (GameObject g in Hierarchy(go).ToArray())
            {
                if (g != go && !g.activeSelfFlag) continue;
                foreach (Component c in g.components.ToArray())
                {
                    if (!(c is MonoBehaviour mb) || !mb) continue;
                    if (nowActive) Wake(mb);
                    else
                    {
                        if (mb.enabled && mb.awoken) Messages.Invoke(mb, "OnDisable", new object[0]);
                        mb.StopAllCoroutines();
                    }
                }
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (!obj) return;
            if (obj is GameObject go)
            {
                foreach (GameObject g in Hierarchy(go).Reverse().ToArray())
                {
                    foreach (Component c in g.components.ToArray()) DestroyComponent(c);
                    g.destroyed = true;
                    objects.Remove(g);
                }
                go.transform.parent?.children.Remove(go.transform);
            }
            else if (obj is Component c) DestroyComponent(c);
            else obj.destroyed = true;
        }

        static void DestroyComponent(Component c)
        {
            if (!c) return;
            if (c is MonoBehaviour mb)
            {
                if (mb.awoken && mb.enabled && mb.gameObject.activeInHierarchy) Messages.Invoke(mb, "OnDisable", new object[0]);
                mb.StopAllCoroutines();
                if (mb.awoken) Messages.Invoke(mb, "OnDestroy", new object[0]);
            }
            c.destroyed = true;
            if (!(c is Transform)) c.gameObject.components.Remove(c);
        }

        internal static void LoadLevel(string name)
        {
            foreach (GameObject g in objects.ToArray())
                if (g && g.transform.parent == null && !g.keepOnLoad) DestroyNow(g);
            Application.loadedLevelName = name;
            // The level index is always passed as 0 here, while Unity passes the loaded level's
            // build index.
            Broadcast("OnLevelWasLoaded", 0);
            Host.LevelLoaded?.Invoke(name);
        }

        /// <summary>Sends an engine message to every script on every active object.</summary>
        internal static void Broadcast(string method, params object[] args)
        {
            foreach (GameObject g in objects.ToArray())
                if (g && g.activeInHierarchy)
                    foreach (Component c in g.components.ToArray())
                        if (c is MonoBehaviour mb && mb && mb.enabled) Messages.Invoke(mb, method, args);
        }

        static IEnumerable<MonoBehaviour> Live()
        {
            return objects.ToArray().Where(g => g && g.activeInHierarchy).SelectMany(g => g.components.ToArray())
                .OfType<MonoBehaviour>();
        }

        internal static void Frame(float deltaTime)
        {
            Time.Advance(deltaTime);
            Action[] answers = nextFrame.ToArray();
            nextFrame.Clear();
            foreach (Action answer in answers) answer();
            foreach (MonoBehaviour mb in Live())
                if (mb && mb.enabled && mb.gameObject.activeInHierarchy && !mb.started)
                {
                    mb.started = true;
                    Messages.Invoke(mb, "Start", new object[0]);
                }
            Each("Update");
            // FixedUpdate runs exactly once per frame, after Update, while Unity runs it on its
            // own fixed timestep before Update, zero or more times per frame.
            Each("FixedUpdate");
            GUI.BeginPass();
            // OnGUI runs once per frame here, while Unity calls it several times per frame, once
            // for layout and once for each event and repaint.
            Each("OnGUI");
            GUI.EndPass();
            // Coroutines resume after OnGUI and there is no LateUpdate, while Unity resumes
            // coroutines that yielded null after Update and before LateUpdate.
            foreach (MonoBehaviour mb in Live())
                foreach (Coroutine c in mb.coroutines.ToArray()) c.Resume();
            foreach (Object o in delayed.ToArray())
                if (o.destroyAt <= Time.time) { delayed.Remove(o); DestroyNow(o); }
        }

        static void Each(string method)
        {
            foreach (MonoBehaviour mb in Live())
                if (mb && mb.started && mb.enabled && mb.gameObject.activeInHierarchy) Messages.Invoke(mb, method, new object[0]);
        }

        // ---- Instantiate: a deep clone whose references to the original's parts point at the clone's parts.

        internal static Object Clone(Object original)
        {
            if (original is GameObject go) return CloneTree(go);
            if (original is Component comp)
            {
                var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
                CloneTree(comp.gameObject, map);
                return (Object)map[comp];
            }
            Object copy = (Object)Copy(original);
            copy.name = original.name + "(Clone)";
            return copy;
        }

        static GameObject CloneTree(GameObject go) { return CloneTree(go, new Dictionary<object, object>(ReferenceEqualityComparer.Instance)); }
        static GameObject CloneTree(GameObject go, Dictionary<object, object> map)
        {
            GameObject root = CopyObject(go, null, map);
            root.name = go.name + "(Clone)";
            foreach (var pair in map.ToArray())
                if (pair.Value is Component c && !(c is Transform)) Remap(c, map);
            foreach (GameObject g in Hierarchy(root).ToArray())
                if (g.activeInHierarchy) foreach (Component c in g.components.ToArray()) Wake(c);
            return root;
        }

        static GameObject CopyObject(GameObject source, Transform parent, Dictionary<object, object> map)
        {
            var copy = new GameObject(source.name) { tag = source.tag, activeSelfFlag = source.activeSelfFlag };
            map[source] = copy;
            map[source.transform] = copy.transform;
            var st = (RectTransform)source.transform; var ct = (RectTransform)copy.transform;
            ct.anchoredPosition = st.anchoredPosition; ct.sizeDelta = st.sizeDelta; ct.pivot = st.pivot;
            ct.localPosition = st.localPosition; ct.localRotation = st.localRotation;
            if (parent != null) { ct.SetParent(parent, false); }
            foreach (Component c in source.components)
            {
                if (c is Transform || !c) continue;
                var cc = (Component)Copy(c);
                cc.gameObject = copy;
                if (cc is MonoBehaviour mb) { mb.awoken = false; mb.started = false; mb.coroutines = new List<Coroutine>(); }
                copy.components.Add(cc);
                map[c] = cc;
            }
            foreach (Transform child in source.transform.children) CopyObject(child.gameObject, ct, map);
            return copy;
        }

        static readonly MethodInfo memberwise = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
        static object Copy(object o) { return memberwise.Invoke(o, null); }

        static void Remap(Component c, Dictionary<object, object> map)
        {
            for (Type t = c.GetType(); t != typeof(Component); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    object v = f.GetValue(c);
                    // Only fields that directly hold an Object or an Object array are remapped
                    // here, while Unity also remaps references inside lists and serialized nested
                    // classes.
                    if (v is Object && map.TryGetValue(v, out object mapped)) f.SetValue(c, mapped);
                    else if (v is Object[] arr && arr.Any(e => e != null && map.ContainsKey(e)))
                    {
                        var na = (Array)arr.Clone();
                        for (int i = 0; i < arr.Length; i++)
                            if (arr[i] != null && map.TryGetValue(arr[i], out object m)) na.SetValue(m, i);
                        f.SetValue(c, na);
                    }
                }
        }

        internal static void Reset()
        {
            foreach (GameObject g in objects.ToArray()) DestroyNow(g);
            objects.Clear();
            delayed.Clear();
            nextFrame.Clear();
        }
    }
}
