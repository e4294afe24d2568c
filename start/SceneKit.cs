// The host's tools for building a scene's objects as the engine loads them from a scene file:
// objects are built under an inactive root, their inspector fields set, and only then woken.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

public static class SceneKit
{
    private const BindingFlags InstanceFields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

    private static readonly List<GameObject> asleep = new List<GameObject>();

    static SceneKit() { Engine.Resetting += asleep.Clear; }

    /// <summary>A scene root, inactive until Wake: what is added under it wakes (Awake, OnEnable) then.</summary>
    public static GameObject Root(string name)
    {
        var root = new GameObject(name);
        root.SetActive(false);
        asleep.Add(root);
        return root;
    }

    /// <summary>Activates the roots made since the last Wake, in the order they were made, as a loaded scene wakes.</summary>
    public static void Wake()
    {
        List<GameObject> roots = asleep.ToList();
        asleep.Clear();
        foreach (GameObject root in roots) if (root) root.SetActive(true);
    }

    /// <summary>A prefab: built under this inactive object. Handed to Resources under its path, it
    /// becomes an asset (out of the scene, its copies active); one held only by a field stays an
    /// inactive scene object, whose copies start inactive.</summary>
    public static GameObject Prefab(string name)
    {
        var prefab = new GameObject(name);
        prefab.SetActive(false);
        return prefab;
    }

    public static T Prefab<T>(string name) where T : Component
    {
        return Prefab(name).AddComponent<T>();
    }

    public static GameObject Child(GameObject parent, string name)
    {
        var child = new GameObject(name);
        child.transform.SetParent(parent.transform, false);
        return child;
    }

    public static T Child<T>(GameObject parent, string name) where T : Component
    {
        GameObject child = Child(parent, name);
        return typeof(T) == typeof(Transform) ? (T)(Component)child.transform : child.AddComponent<T>();
    }

    /// <summary>Children named name + 0, name + 1, ... (count of them), each carrying a T.</summary>
    public static T[] Children<T>(GameObject parent, string name, int count) where T : Component
    {
        return Enumerable.Range(0, count).Select(i => Child<T>(parent, name + i)).ToArray();
    }

    /// <summary>Adds a component and fills its inspector fields that are still null (see Fill).</summary>
    public static T Add<T>(GameObject go) where T : Component
    {
        T component = go.AddComponent<T>();
        Fill(component);
        return component;
    }

    public static void Set(object target, string field, object value)
    {
        Field(target.GetType(), field).SetValue(target, value);
    }

    public static T Get<T>(object target, string field)
    {
        return (T)Field(target.GetType(), field).GetValue(target);
    }

    /// <summary>
    /// Fills the component's inspector fields (public or [SerializeField]) that are still null and
    /// hold a GameObject, a Transform or another component with a blank child object carrying that
    /// type, as a scene file's references would; the new child's own fields are filled the same way.
    /// </summary>
    public static void Fill(Component component)
    {
        Fill(component, new HashSet<Type> { component.GetType() });
    }

    private static void Fill(Component component, HashSet<Type> building)
    {
        foreach (FieldInfo field in InspectorFields(component.GetType()))
        {
            Type type = field.FieldType;
            if (field.GetValue(component) is UnityEngine.Object existing && existing) continue;
            if (type == typeof(GameObject))
            {
                field.SetValue(component, Child(component.gameObject, field.Name));
            }
            else if (typeof(Component).IsAssignableFrom(type) && !type.IsAbstract && !building.Contains(type))
            {
                Component child = type == typeof(Transform)
                    ? Child(component.gameObject, field.Name).transform
                    : Child(component.gameObject, field.Name).AddComponent(type);
                field.SetValue(component, child);
                if (child is MonoBehaviour)
                {
                    building.Add(type);
                    Fill(child, building);
                    building.Remove(type);
                }
            }
        }
    }

    private static IEnumerable<FieldInfo> InspectorFields(Type type)
    {
        for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Component); t = t.BaseType)
        {
            foreach (FieldInfo f in t.GetFields(InstanceFields))
            {
                if (f.IsDefined(typeof(HideInInspector))) continue;
                if (f.IsPublic ? !f.IsDefined(typeof(NonSerializedAttribute)) : f.IsDefined(typeof(SerializeField)))
                    yield return f;
            }
        }
    }

    private static FieldInfo Field(Type type, string name)
    {
        for (Type t = type; t != null; t = t.BaseType)
        {
            FieldInfo f = t.GetField(name, InstanceFields);
            if (f != null) return f;
        }
        throw new MissingFieldException(type.Name, name);
    }
}
