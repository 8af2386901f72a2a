// The start's one reflective helper: gives every null inspector field a blank placeholder of its type,
// as the Unity scene and prefabs would hold something there.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Gives scripts' null public inspector fields blank objects of the field's type, as a scene would
/// hold. Fill(GameObject) runs Fill(Component) on every script under a root, inactive ones
/// included. Fill(Component) sets each null field of the script's own types: arrays get ArrayLength
/// entries, Unity object fields get objects from Make, and engine classes get default instances.
/// Make adds GameObject and component objects as children of the script, so the next pass of
/// Fill(GameObject) fills the scripts it created.
/// </summary>
public static class Placeholders
{
    /// <summary>
    /// Size of every array made for a null array field, and of every null or empty array of Unity
    /// objects, each slot of which Make fills.
    /// </summary>
    public const int ArrayLength = 4;

    // Placeholders made for a script get their own fields filled too, a few levels down.
    public static void Fill(GameObject _root)
    {
        // Keeps each script filled once across the passes, so a later pass only reaches scripts
        // that Make added in the pass before.
        HashSet<MonoBehaviour> done = new HashSet<MonoBehaviour>();
        // Scripts made in the third pass keep their null fields.
        for (int depth = 0; depth < 3; depth++)
        {
            foreach (MonoBehaviour behaviour in _root.GetComponentsInChildren<MonoBehaviour>(true))
            {
                if (done.Add(behaviour))
                {
                    Fill(behaviour);
                }
            }
        }
    }

    public static void Fill(Component _component)
    {
        // Stops at the first base type from another assembly, so MonoBehaviour's own fields are
        // left alone; DeclaredOnly with this walk reads each level's fields once.
        for (Type type = _component.GetType(); type != null && type.Assembly == _component.GetType().Assembly; type = type.BaseType)
        {
            foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
            {
                if (field.IsNotSerialized)
                {
                    continue;
                }
                object value = field.GetValue(_component);
                Type fieldType = field.FieldType;
                // A null array of any element type, such as numbers or colours, becomes four
                // default entries.
                if (fieldType.IsArray && value == null)
                {
                    // Inspector lists (colours, numbers) hold a few default entries.
                    value = Array.CreateInstance(fieldType.GetElementType(), ArrayLength);
                    field.SetValue(_component, value);
                }
                // Slots that are null or hold destroyed objects get a made object named after the
                // field and its index, such as "stars0" to "stars3".
                if (fieldType.IsArray && typeof(UnityEngine.Object).IsAssignableFrom(fieldType.GetElementType()))
                {
                    Array array = value as Array;
                    if (array == null || array.Length == 0)
                    {
                        array = Array.CreateInstance(fieldType.GetElementType(), ArrayLength);
                    }
                    for (int i = 0; i < array.Length; i++)
                    {
                        if ((array.GetValue(i) as UnityEngine.Object) == null)
                        {
                            array.SetValue(Make(fieldType.GetElementType(), field.Name + i, _component.transform), i);
                        }
                    }
                    field.SetValue(_component, array);
                }
                else if (typeof(UnityEngine.Object).IsAssignableFrom(fieldType) && (value as UnityEngine.Object) == null)
                {
                    field.SetValue(_component, Make(fieldType, field.Name, _component.transform));
                }
                else if (value == null && fieldType.Assembly == typeof(UnityEngine.Object).Assembly && fieldType.IsClass)
                {
                    // An engine value the inspector holds (a Gradient): a default one.
                    field.SetValue(_component, Activator.CreateInstance(fieldType, true));
                }
            }
        }
    }

    // A GameObject or component becomes a child object of the holder; art is a blank asset.
    public static UnityEngine.Object Make(Type _type, string _name, Transform _parent)
    {
        // Graphic maps to TextMeshProUGUI; any other abstract type maps to its first concrete
        // subtype in the same assembly, and First throws if there is none.
        if (_type.IsAbstract)
        {
            _type = _type == typeof(Graphic) ? typeof(TMPro.TextMeshProUGUI) : _type.Assembly.GetTypes().First(t => !t.IsAbstract && _type.IsAssignableFrom(t));
        }
        if (_type == typeof(GameObject) || typeof(Component).IsAssignableFrom(_type))
        {
            GameObject go = new GameObject(_name);
            go.transform.SetParent(_parent, false);
            // A UI parent makes a UI child; Image is skipped for a Graphic type, since a
            // GameObject holds only one Graphic.
            if (_parent is RectTransform)
            {
                // A UI object: a rect with an image, as panels and buttons have.
                go.AddComponent<RectTransform>();
                if (!typeof(Graphic).IsAssignableFrom(_type))
                {
                    go.AddComponent<Image>();
                }
            }
            if (_type == typeof(GameObject))
            {
                return go;
            }
            if (_type == typeof(Transform))
            {
                return go.transform;
            }
            // GetComponent comes first because a RectTransform or an Image may already be there
            // when that is the requested type.
            Component component = go.GetComponent(_type) ?? go.AddComponent(_type);
            return component;
        }
        if (_type == typeof(Material))
        {
            return new Material(Shader.Find("Standard"));
        }
        if (_type == typeof(Texture) || _type == typeof(Texture2D))
        {
            return new Texture2D(4, 4);
        }
        if (_type == typeof(Shader))
        {
            // Looks the shader up by the field's name.
            return Shader.Find(_name);
        }
        if (_type == typeof(RenderTexture))
        {
            return new RenderTexture(4, 4, 0);
        }
        if (_type == typeof(Mesh))
        {
            return Mesh.CreateCube();
        }
        // Any other Unity object type comes from its parameterless constructor, which may be
        // non-public.
        return (UnityEngine.Object)Activator.CreateInstance(_type, true);
    }
}
