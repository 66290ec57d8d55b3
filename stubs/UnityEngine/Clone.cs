// Stand-in for Unity's engine (UnityEngine): Instantiate's deep copy of a GameObject hierarchy. Scripts get their public
// and [SerializeField] fields copied (serializable classes, arrays and lists too); references into the copied hierarchy
// are pointed at the copies, others are kept.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	static class Cloner
	{
		internal static Object Instantiate(Object original, bool setPose, Vector3 position, Quaternion rotation)
		{
			GameObject source = original is Component component ? component.gameObject : (GameObject)original;
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			EngineHost.suspended++;
			GameObject clone;
			try
			{
				clone = CloneTree(source, map);
				foreach (KeyValuePair<Object, Object> pair in new List<KeyValuePair<Object, Object>>(map))
				{
					if (pair.Key is MonoBehaviour)
						CopyFields(pair.Key, pair.Value, pair.Key.GetType(), typeof(MonoBehaviour), map, 0);
					else if (pair.Key is Component)
						((Component)pair.Value).AfterClone(o => Map(o, map));
				}
				foreach (KeyValuePair<Object, Object> pair in map)
					if (pair.Key is Transform t)
						foreach (Transform child in t.children)
							((Transform)pair.Value).children.Add((Transform)map[child]);
				foreach (KeyValuePair<Object, Object> pair in map)
					if (pair.Value is Transform t)
						foreach (Transform child in t.children)
							child.parentTransform = t;
				clone.name = source.name + "(Clone)";
				clone.transform.localPosition = source.transform.position;
				clone.transform.localRotation = source.transform.rotation;
				clone.transform.localScale = source.transform.lossyScale;
				if (setPose)
				{
					clone.transform.position = position;
					clone.transform.rotation = rotation;
				}
			}
			finally
			{
				EngineHost.suspended--;
			}
			if (EngineHost.suspended == 0 && clone.activeInHierarchy)
				EngineHost.Activate(clone);
			return map[original is Component ? original : source];
		}

		static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
		{
			Transform transform = (Transform)source.transform.ShallowCopy();
			GameObject clone = new GameObject(source.name, transform);
			clone.active = source.active;
			clone.layer = source.layer;
			clone.tag = source.tag;
			map[source] = clone;
			map[source.transform] = transform;
			foreach (Component component in source.components)
			{
				if (component is Transform || component.destroyed)
					continue;
				Component copy;
				if (component is MonoBehaviour mb)
				{
					copy = (Component)Activator.CreateInstance(component.GetType(), true);
					((Behaviour)copy).enabled = mb.enabled;
				}
				else
					copy = (Component)component.ShallowCopy();
				copy.awoken = copy.live = false;
				clone.Attach(copy);
				map[component] = copy;
			}
			foreach (Transform child in source.transform.children)
				CloneTree(child.gameObject, map);
			transform.awoken = transform.live = false;
			return clone;
		}

		static Object Map(Object o, Dictionary<Object, Object> map)
		{
			Object mapped;
			return (object)o != null && map.TryGetValue(o, out mapped) ? mapped : o;
		}

		static void CopyFields(object source, object target, Type type, Type stop, Dictionary<Object, Object> map, int depth)
		{
			for (Type t = type; t != null && t != stop && t != typeof(object); t = t.BaseType)
			{
				foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (field.IsInitOnly || !(field.IsPublic && !field.IsNotSerialized || field.IsDefined(typeof(SerializeField))))
						continue;
					object value;
					if (TryCopy(field.GetValue(source), map, depth, out value))
						field.SetValue(target, value);
				}
			}
		}

		static bool TryCopy(object value, Dictionary<Object, Object> map, int depth, out object result)
		{
			result = value;
			if (value == null || value is string || value.GetType().IsPrimitive || value.GetType().IsEnum)
				return true;
			if (value is Object o)
			{
				result = Map(o, map);
				return true;
			}
			Type type = value.GetType();
			if (value is Array array)
			{
				if (array.Rank != 1)
					return false;
				Array copy = Array.CreateInstance(type.GetElementType(), array.Length);
				for (int i = 0; i < array.Length; i++)
				{
					object element;
					TryCopy(array.GetValue(i), map, depth, out element);
					copy.SetValue(element, i);
				}
				result = copy;
				return true;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList copy = (IList)Activator.CreateInstance(type);
				foreach (object item in (IList)value)
				{
					object element;
					TryCopy(item, map, depth, out element);
					copy.Add(element);
				}
				result = copy;
				return true;
			}
			// Any other struct is kept as the same boxed value, so Object references inside a
			// serializable struct still point into the original hierarchy; Unity's Instantiate
			// remaps those references as well.
			if (type.IsValueType)
				return true;
			if (!type.IsSerializable || depth >= 10 || value is Delegate || (type.Namespace != null && type.Namespace.StartsWith("System")))
				return false;
			result = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
				? Activator.CreateInstance(type, true) : RuntimeHelpers.GetUninitializedObject(type);
			CopyFields(value, result, type, null, map, depth + 1);
			return true;
		}
	}
}
