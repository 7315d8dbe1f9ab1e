using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using OBTAVEL;
using Spine.Unity;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Example
{
	/// <summary>
	/// What a scene file gives the engine: objects with their components and serialized values,
	/// woken together once the scene is built, and assets (sprites, animator controllers, skeletons).
	/// </summary>
	public static class SceneKit
	{
		static readonly List<GameObject> roots = new List<GameObject>();
		static GameObject prefabs;

		/// <summary>
		/// A new object under parent, with the components. A root object stays asleep until Wake, so
		/// its serialized fields are set before its Awake runs, as when Unity loads a scene.
		/// </summary>
		public static GameObject Obj(string name, Transform parent = null, params Type[] components)
		{
			var go = new GameObject(name);
			if (parent == null)
			{
				go.SetActive(false);
				roots.Add(go);
			}
			else
				go.transform.SetParent(parent, false);
			foreach (var type in components)
				go.AddComponent(type);
			return go;
		}

		public static GameObject Obj(string name, Transform parent, Vector3 position, params Type[] components)
		{
			var go = Obj(name, parent, components);
			go.transform.position = position;
			return go;
		}

		/// <summary>
		/// A UI object (RectTransform) with the components.
		/// </summary>
		public static GameObject UI(string name, Transform parent, params Type[] components)
		{
			return Obj(name, parent, components.Prepend(typeof(RectTransform)).ToArray());
		}

		/// <summary>
		/// An asset object kept out of the scene: it never wakes, Instantiate makes live copies.
		/// </summary>
		public static GameObject Prefab(string name, params Type[] components)
		{
			if (prefabs == null)
			{
				prefabs = new GameObject("[Prefabs]");
				prefabs.SetActive(false);
			}
			return Obj(name, prefabs.transform, components);
		}

		/// <summary>
		/// A button with an image and the click sound; onClick is what the scene file wires to it.
		/// </summary>
		public static Button Button(string name, Transform parent, UnityAction onClick)
		{
			var go = UI(name, parent, typeof(Image), typeof(Button), typeof(ButtonClickSound));
			var button = go.GetComponent<Button>();
			button.targetGraphic = go.GetComponent<Image>();
			if (onClick != null)
				button.onClick.AddListener(onClick);
			return button;
		}

		/// <summary>
		/// An object saved inactive in the scene (a root one is then left asleep by Wake).
		/// </summary>
		public static GameObject Inactive(GameObject go)
		{
			go.SetActive(false);
			roots.Remove(go);
			return go;
		}

		/// <summary>
		/// Wakes the scene's root objects in the order they were made.
		/// </summary>
		public static void Wake()
		{
			var list = roots.ToArray();
			roots.Clear();
			prefabs = null;
			foreach (var root in list)
				root.SetActive(true);
		}

		/// <summary>
		/// Gives every still-empty serialized field of the component a value, as a scene file does:
		/// a reference to a Unity object becomes a new child object (with the component of the
		/// field's type) or a new sprite, named after the field; a serializable class becomes a new
		/// instance, filled the same way.
		/// </summary>
		public static T Fill<T>(T component) where T : Component
		{
			FillFields(component, component.transform);
			return component;
		}

		static void FillFields(object target, Transform parent)
		{
			for (var type = target.GetType(); type != null && type.Assembly != typeof(Object).Assembly && type != typeof(object); type = type.BaseType)
				foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if ((!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) || f.IsDefined(typeof(NonSerializedAttribute)) || f.GetCustomAttribute<HideInInspector>() != null)
						continue;
					object value = f.GetValue(target);
					if (typeof(Object).IsAssignableFrom(f.FieldType))
					{
						if ((Object)value == null && (value = Make(f.FieldType, FieldName(f.Name), parent)) != null)
							f.SetValue(target, value);
					}
					else if (value == null && f.FieldType.IsClass && f.FieldType.IsDefined(typeof(SerializableAttribute), false) && !f.FieldType.IsArray && f.FieldType.GetConstructor(Type.EmptyTypes) != null)
					{
						value = Activator.CreateInstance(f.FieldType);
						FillFields(value, parent);
						f.SetValue(target, value);
					}
				}
		}

		static Object Make(Type type, string name, Transform parent)
		{
			if (type == typeof(Sprite))
				return Sprite(name);
			if (type == typeof(GameObject))
				return Obj(name, parent);
			if (type == typeof(Transform))
				return Obj(name, parent).transform;
			if (!typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
				return null;
			var go = typeof(UIBehaviour).IsAssignableFrom(type) || type == typeof(RectTransform) ? UI(name, parent) : Obj(name, parent);
			return type == typeof(RectTransform) ? go.transform : go.AddComponent(type);
		}

		/// <summary>
		/// "_coinsPanel" gives "CoinsPanel".
		/// </summary>
		static string FieldName(string field)
		{
			field = field.TrimStart('_');
			return char.ToUpperInvariant(field[0]) + field.Substring(1);
		}

		public static Sprite Sprite(string name)
		{
			return new Sprite { name = name };
		}

		/// <summary>
		/// Skeleton data with a "default" skin, the other skins and the animations (name, seconds).
		/// </summary>
		public static SkeletonDataAsset Skeleton(string[] skins, params (string name, float seconds)[] animations)
		{
			var asset = ScriptableObject.CreateInstance<SkeletonDataAsset>();
			asset.AddSkin("default");
			foreach (var skin in skins)
				asset.AddSkin(skin);
			foreach (var a in animations)
				asset.AddAnimation(a.name, a.seconds);
			return asset;
		}

		public static T With<T>(T component, Action<T> setup)
		{
			setup(component);
			return component;
		}
	}
}
