/*
 * Helpers that assemble scene content in code: GameObjects with components, UI controls wired to
 * their callbacks, and reflective writes into serialized fields. Set and FieldOf let builders fill
 * private fields by name and chain the calls. FillPlaceholders runs after a prefab or scene is
 * built. It walks every game component's serialized fields and gives the empty ones blank objects,
 * empty collections or fresh instances, so the components find no null where they expect
 * something. Placeholder decides which kind of object a field type gets.
 */
using System;
using System.Linq;
using System.Reflection;
using Solrovik;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// What a scene or prefab file does: objects, components and their serialized fields.
    /// </summary>
    public static class Build
    {
        /// <summary>
        /// DeclaredOnly is added where these flags are used, so each level of a class hierarchy is
        /// searched on its own.
        /// </summary>
        private const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>
        /// SetParent with worldPositionStays false keeps the new object's local transform
        /// unchanged. With a null parent, the object stays a root.
        /// </summary>
        public static GameObject Object(string name, Transform parent = null, params Type[] components)
        {
            var gameObject = new GameObject(name, components);
            gameObject.transform.SetParent(parent, false);
            return gameObject;
        }

        public static T Add<T>(string name, Transform parent = null) where T : Component => Object(name, parent).AddComponent<T>();

        /// <summary>Sets a field, private ones too, as the inspector would.</summary>
        public static T Set<T>(this T target, string field, object value)
        {
            // Throws MissingFieldException when no class in the hierarchy declares the name. For a
            // value-type target the write lands in a boxed copy, not in the returned value, so
            // such targets are passed as object (see Assets.Teams).
            FieldOf(target.GetType(), field).SetValue(target, value);
            return target;
        }

        public static Transform Canvas(string name = "Canvas") => Object(name, null, typeof(RectTransform), typeof(Canvas)).transform;

        public static Text Text(string name, Transform parent, string text = "")
        {
            var label = Object(name, parent, typeof(RectTransform)).AddComponent<Text>();
            label.text = text;
            return label;
        }

        public static Button Button(string name, Transform parent, UnityAction onClick)
        {
            var button = Object(name, parent, typeof(RectTransform)).AddComponent<Button>();
            button.onClick.AddListener(onClick);
            return button;
        }

        public static Slider Slider(string name, Transform parent, float min = 0f, float max = 1f)
        {
            var slider = Object(name, parent, typeof(RectTransform)).AddComponent<Slider>();
            slider.minValue = min;
            slider.maxValue = max;
            return slider;
        }

        /// <summary>
        /// Every listener is added in the given order, and none is added when the list is empty.
        /// </summary>
        public static Toggle Toggle(string name, Transform parent, params UnityAction<bool>[] onValueChanged)
        {
            var toggle = Object(name, parent, typeof(RectTransform)).AddComponent<Toggle>();
            foreach (var call in onValueChanged)
                toggle.onValueChanged.AddListener(call);
            return toggle;
        }

        public static Transform Panel(string name, Transform parent, bool active = true)
        {
            // An inactive panel is built with its children but stays hidden until something
            // activates it.
            var panel = Object(name, parent, typeof(RectTransform));
            panel.SetActive(active);
            return panel.transform;
        }

        /// <summary>A selector row: previous and next buttons around a label, as the switch buttons use them.</summary>
        public static T Switch<T>(string name, Transform parent) where T : SwitchButton
        {
            var selector = Object(name, parent, typeof(RectTransform)).AddComponent<T>();
            // The buttons call the selector's own previous and next methods, and the label is
            // stored in its changedText field.
            Button("Previous", selector.transform, selector.SelectPreviousElement);
            Button("Next", selector.transform, selector.SelectNextElement);
            return selector.Set("changedText", Text("Label", selector.transform));
        }

        /// <summary>A label that LocalizationController keeps in the current language.</summary>
        public static Text Label(string name, Transform parent, int id)
        {
            var label = Text(name, parent);
            label.gameObject.AddComponent<LocalizationController>().ID = id;
            return label;
        }

        /// <summary>
        /// Gives every unset view or art reference of the game's components a blank object named
        /// after the field, under the component's object; unset arrays, lists and serializable
        /// classes (events) are empty, as Unity reads them from a scene.
        /// </summary>
        public static void FillPlaceholders(GameObject root)
        {
            // The component list is taken once, before any field is written, so components added
            // here as placeholders are not visited in turn. Inactive children are included.
            // Components whose type lives in Engine's assembly are skipped.
            foreach (var component in root.GetComponentsInChildren<MonoBehaviour>(true).Where(c => c.GetType().Assembly != typeof(Engine).Assembly))
            {
                // Walks from the concrete type up to MonoBehaviour, with DeclaredOnly, because
                // private fields of base classes are returned only by a query on the class that
                // declares them.
                for (var type = component.GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
                {
                    foreach (var field in type.GetFields(Fields | BindingFlags.DeclaredOnly))
                    {
                        // Public or [SerializeField] fields count as serialized, and readonly ones
                        // are skipped since the inspector could not set them either.
                        var serialized = field.IsPublic || field.IsDefined(typeof(SerializeField));
                        if (!serialized || field.IsInitOnly)
                            continue;
                        // The cast uses Unity's null comparison, so a destroyed object also counts
                        // as unset. The branches are exclusive, so a view field never falls
                        // through to the collection or instance cases.
                        if (IsView(field.FieldType) && field.GetValue(component) as UnityEngine.Object == null)
                            field.SetValue(component, Placeholder(field.Name, field.FieldType, component.transform));
                        else if (field.GetValue(component) == null && (field.FieldType.IsArray || IsList(field.FieldType)))
                            field.SetValue(component, field.FieldType.IsArray ? Array.CreateInstance(field.FieldType.GetElementType(), 0) : Activator.CreateInstance(field.FieldType));
                        else if (field.GetValue(component) == null && field.FieldType.IsDefined(typeof(SerializableAttribute), false) && field.FieldType.GetConstructor(Type.EmptyTypes) != null)
                            field.SetValue(component, Activator.CreateInstance(field.FieldType));
                    }
                }
            }
        }

        /// <summary>
        /// Only List&lt;T&gt; counts; other generic collections are left null.
        /// </summary>
        private static bool IsList(Type type) => type.IsGenericType && type.GetGenericTypeDefinition() == typeof(System.Collections.Generic.List<>);

        /// <summary>
        /// GameObject, or any UnityEngine.Object type declared in Engine's assembly. &amp;&amp;
        /// binds tighter than ||, so the assembly test applies only to the second alternative.
        /// </summary>
        private static bool IsView(Type type)
            => type == typeof(GameObject) || type.Assembly == typeof(Engine).Assembly && typeof(UnityEngine.Object).IsAssignableFrom(type);

        private static UnityEngine.Object Placeholder(string name, Type type, Transform parent)
        {
            // An abstract type is replaced by the first concrete type in Engine's assembly that
            // derives from it. First throws if there is none.
            if (type.IsAbstract)
                type = typeof(Engine).Assembly.GetTypes().First(t => type.IsAssignableFrom(t) && !t.IsAbstract);
            if (type == typeof(GameObject))
                return Object(name, parent);
            if (typeof(Component).IsAssignableFrom(type))
            {
                // The holder gets a RectTransform for UI transform types and a plain Transform
                // otherwise. A Transform field then gets the holder's own transform, and any other
                // component is added to the holder.
                var holder = Object(name, parent, typeof(RectTransform).IsAssignableFrom(type) ? typeof(RectTransform) : typeof(Transform));
                return typeof(Transform).IsAssignableFrom(type) ? holder.transform : holder.AddComponent(type);
            }
            // ScriptableObjects must come from CreateInstance. Other assets are built with their
            // parameterless constructor, non-public ones allowed, and take the field's name.
            var asset = type.IsSubclassOf(typeof(ScriptableObject)) ? ScriptableObject.CreateInstance(type) : (UnityEngine.Object)Activator.CreateInstance(type, true);
            asset.name = name;
            return asset;
        }

        private static FieldInfo FieldOf(Type type, string name)
        {
            // Climbs the base types until one declares the field, so the most derived declaration
            // wins when a name is reused.
            for (var t = type; t != null; t = t.BaseType)
            {
                var field = t.GetField(name, Fields | BindingFlags.DeclaredOnly);
                if (field != null)
                    return field;
            }
            throw new MissingFieldException(type.Name, name);
        }
    }
}
