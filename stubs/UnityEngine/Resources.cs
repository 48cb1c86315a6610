// Stand-in for Unity's engine (UnityEngine): Resources, prefabs and Instantiate.
//
// A prefab is a text file, NAME.prefab, one object a line, two spaces of indent a level of the hierarchy:
//   Name [off] [tag=T] [layer=N] [pos=x,y,z] [rot=x,y,z] [scale=x,y,z] [ui] [size=w,h] [pivot=x,y]
//     +Component field=value ...
// "off" makes the object inactive and "ui" gives it a RectTransform. A component's fields (public, or
// [SerializeField]) and the stand-in's own component properties take numbers, flags, enum names, vectors as x,y,z,
// or the names of other objects in the prefab: a GameObject field gets that object, a component field the object's
// component of the field's type. Sprites, materials and textures are named (textures load from Resources); arrays are
// comma-separated.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static class Resources
	{
		static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

		public static Object Load(string path)
		{
			if (loaded.TryGetValue(path, out Object found)) return found;
			string folder = Path.Combine(AppContext.BaseDirectory, "Resources");
			string file = Directory.Exists(folder) ? Directory.GetFiles(folder, path + ".*").FirstOrDefault() : null;
			if (file == null) return null;
			Object result = file.EndsWith(".prefab") ? Prefab.Read(File.ReadAllLines(file)) : (Object)Texture2D.Decode(File.ReadAllBytes(file));
			// The asset is named with the whole path given, folders included. Unity names an asset
			// after the file alone.
			result.name = path;
			return loaded[path] = result;
		}

		/// <summary>
		/// Only the first file matching the path is loaded, and it is checked against the type
		/// afterwards. So if that file is of another type the result is null, even when a file of
		/// the asked type shares the name. Unity returns an asset of the asked type found at the
		/// path.
		/// </summary>
		public static Object Load(string path, Type systemTypeInstance)
		{
			Object result = Load(path);
			return systemTypeInstance.IsInstanceOfType(result) ? result : null;
		}
	}

	static class Prefab
	{
		const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		internal static GameObject Read(string[] lines)
		{
			var objects = new Dictionary<string, GameObject>();
			var stack = new List<GameObject>();
			var fields = new List<(Component, string[])>();
			foreach (string line in lines) {
				string text = line.Trim();
				if (text == "" || text.StartsWith("#")) continue;
				string[] tokens = text.Split(' ', StringSplitOptions.RemoveEmptyEntries);
				if (text.StartsWith("+")) {
					Type type = FindType(tokens[0].Substring(1));
					Component component = stack.Last().GetComponent(type);
					if (component == null || type == typeof(Transform) || type == typeof(RectTransform)) {
						component = component ?? (Component)Activator.CreateInstance(type, true);
						component.gameObject = stack.Last();
						if (!stack.Last().components.Contains(component)) stack.Last().components.Add(component);
					}
					fields.Add((component, tokens.Skip(1).ToArray()));
					continue;
				}
				int depth = (line.Length - line.TrimStart().Length) / 2;
				var gameObject = new GameObject(tokens[0], tokens.Contains("ui"));
				stack.RemoveRange(depth, stack.Count - depth);
				if (depth > 0) gameObject.transform.SetParent(stack[depth - 1].transform);
				stack.Add(gameObject);
				objects.Add(tokens[0], gameObject);
				fields.Add((gameObject.transform, tokens.Skip(1).Where(t => t != "ui").ToArray()));
			}
			foreach ((Component component, string[] assignments) in fields) {
				foreach (string assignment in assignments) {
					if (assignment == "off") { component.gameObject.active = false; continue; }
					string[] pair = assignment.Split('=', 2);
					Set(component, pair[0], pair[1], objects);
				}
			}
			return objects[lines.First(l => l.Trim() != "" && !l.Trim().StartsWith("#")).Trim().Split(' ')[0]];
		}

		static Type FindType(string name)
		{
			return ScriptTypes().First(t => t.Name == name && typeof(Component).IsAssignableFrom(t));
		}

		/// <summary>The types of this assembly and of every loaded assembly, or assembly they reference, that uses it.</summary>
		internal static IEnumerable<Type> ScriptTypes()
		{
			var seen = new HashSet<string>();
			var queue = new Queue<Assembly>(AppDomain.CurrentDomain.GetAssemblies());
			while (queue.Count > 0) {
				Assembly assembly = queue.Dequeue();
				AssemblyName[] references = assembly.GetReferencedAssemblies();
				if (!seen.Add(assembly.FullName) || (assembly != typeof(Object).Assembly && references.All(r => r.Name != "UnityEngine"))) continue;
				foreach (Type type in assembly.GetTypes()) yield return type;
				foreach (AssemblyName reference in references) {
					if (!seen.Contains(reference.FullName)) queue.Enqueue(Assembly.Load(reference));
				}
			}
		}

		static void Set(Component component, string name, string value, Dictionary<string, GameObject> objects)
		{
			switch (component is Transform ? name : "") {
				case "tag": component.gameObject.tag = value; return;
				case "layer": component.gameObject.layer = int.Parse(value); return;
				case "pos": name = "localPosition"; break;
				case "rot": component.transform.localRotation = Quaternion.Euler((Vector3)Convert(typeof(Vector3), value, objects)); return;
				case "scale": name = "localScale"; break;
				case "size": name = "sizeDelta"; break;
			}
			for (Type t = component.GetType(); t != null; t = t.BaseType) {
				FieldInfo field = t.GetField(name, Members);
				if (field != null) { field.SetValue(component, Convert(field.FieldType, value, objects)); return; }
				PropertyInfo property = t.GetProperty(name, Members);
				if (property != null) { property.SetValue(component, Convert(property.PropertyType, value, objects)); return; }
			}
			throw new InvalidDataException(component.GetType().Name + " has no " + name);
		}

		static object Convert(Type type, string value, Dictionary<string, GameObject> objects)
		{
			float[] n() => value.Split(',').Select(v => float.Parse(v, CultureInfo.InvariantCulture)).ToArray();
			if (type.IsArray) {
				string[] items = value.Split(',');
				Array array = Array.CreateInstance(type.GetElementType(), items.Length);
				for (int i = 0; i < items.Length; i++) array.SetValue(Convert(type.GetElementType(), items[i], objects), i);
				return array;
			}
			if (type == typeof(Vector3)) { float[] v = n(); return new Vector3(v[0], v[1], v[2]); }
			if (type == typeof(Vector2)) { float[] v = n(); return new Vector2(v[0], v[1]); }
			if (type == typeof(Color)) { float[] v = n(); return new Color(v[0], v[1], v[2], v[3]); }
			if (type == typeof(Rect)) { float[] v = n(); return new Rect(v[0], v[1], v[2], v[3]); }
			if (type.IsEnum) return Enum.Parse(type, value);
			if (type == typeof(string)) return value;
			if (type.IsPrimitive) return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
			if (type == typeof(Sprite)) return new Sprite { name = value };
			if (type == typeof(Material)) return new Material((Shader)null) { name = value };
			if (typeof(Texture).IsAssignableFrom(type)) return Resources.Load(value);
			if (!objects.TryGetValue(value, out GameObject target)) throw new InvalidDataException("no object " + value);
			if (type == typeof(GameObject)) return target;
			return target.GetComponent(type) ?? throw new InvalidDataException(value + " has no " + type.Name);
		}

		/// <summary>Copies a hierarchy into the scene, references inside it pointing at the copies, and wakes it.</summary>
		internal static GameObject Clone(GameObject source)
		{
			var map = new Dictionary<Object, Object>();
			GameObject copy = CopyTree(source, null, map);
			foreach (KeyValuePair<Object, Object> pair in map.ToList()) {
				if (pair.Key is Component original) CopyState(original, (Component)pair.Value, map);
			}
			Host.AddToScene(copy);
			if (copy.activeSelf) Host.Awaken(copy);
			return copy;
		}

		static GameObject CopyTree(GameObject source, Transform parent, Dictionary<Object, Object> map)
		{
			var copy = new GameObject(source.name + (parent == null ? "(Clone)" : ""), source.transform is RectTransform) {
				tag = source.tag, layer = source.layer, active = source.activeSelf, inScene = true
			};
			if (parent != null) copy.transform.SetParent(parent);
			map[source] = copy;
			map[source.transform] = copy.transform;
			foreach (Component component in source.components.Skip(1)) {
				var clone = (Component)Activator.CreateInstance(component.GetType(), true);
				clone.gameObject = copy;
				copy.components.Add(clone);
				map[component] = clone;
			}
			foreach (Transform child in source.transform.children) CopyTree(child.gameObject, copy.transform, map);
			return copy;
		}

		static void CopyState(Component original, Component copy, Dictionary<Object, Object> map)
		{
			for (Type t = original.GetType(); t != typeof(Component); t = t.BaseType) {
				foreach (FieldInfo field in t.GetFields(Members)) {
					bool serialized = (field.IsPublic && !field.IsNotSerialized) || field.IsDefined(typeof(SerializeField));
					if (serialized && !field.IsInitOnly && !typeof(Delegate).IsAssignableFrom(field.FieldType)) field.SetValue(copy, Remap(field.GetValue(original), map));
				}
				if (t.Assembly != typeof(Component).Assembly) continue;
				foreach (PropertyInfo property in t.GetProperties(Members)) {
					if (property.CanWrite && property.GetMethod.IsPublic && property.SetMethod.IsPublic && property.Name != "material" && property.Name != "projectionMatrix" && property.GetIndexParameters().Length == 0)
						property.SetValue(copy, Remap(property.GetValue(original), map));
				}
			}
		}

		/// <summary>
		/// Arrays get a new array, but a List or a plain serializable class held in a field reaches
		/// the copy as the same instance, so clone and source share it. Unity's Instantiate gives
		/// the copy its own list or object.
		/// </summary>
		static object Remap(object value, Dictionary<Object, Object> map)
		{
			if (value is Object o && map.TryGetValue(o, out Object copy)) return copy;
			if (value is Array array && !(value is string)) {
				Array result = (Array)array.Clone();
				for (int i = 0; i < result.Length; i++) result.SetValue(Remap(result.GetValue(i), map), i);
				return result;
			}
			return value;
		}
	}
}
