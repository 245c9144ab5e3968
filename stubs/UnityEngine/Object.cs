// Stand-in for Unity 5's UnityEngine.Object: identity, destroyed-equals-null, Instantiate (deep clone), Destroy, Find.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		static int s_NextId;
		[NonSerialized] internal int m_Id = ++s_NextId;
		[NonSerialized] internal bool m_Destroyed;
		[NonSerialized] internal string m_Name;

		public Object() { if (!(this is GameObject) && !(this is Component)) Host.s_Assets.Add(this); }

		public virtual string name { get { return m_Name; } set { m_Name = value; } }
		public int GetInstanceID() { return m_Id; }
		public override int GetHashCode() { return m_Id; }
		public override bool Equals(object other)
		{
			if (other != null && !(other is Object)) return false;
			return this == (Object)other;
		}
		public override string ToString() { return m_Name + " (" + GetType().FullName + ")"; }

		public static implicit operator bool(Object o) { return (object)o != null && !o.m_Destroyed; }
		public static bool operator ==(Object a, Object b)
		{
			bool an = (object)a == null || a.m_Destroyed, bn = (object)b == null || b.m_Destroyed;
			if (an || bn) return an && bn;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }

		public static T Instantiate<T>(T original) where T : Object { return (T)Clone(original, null, null); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Clone(original, position, rotation); }

		public static void Destroy(Object obj)
		{
			if (obj && !Host.s_PendingDestroy.Contains(obj)) Host.s_PendingDestroy.Add(obj);
		}

		public static void DestroyImmediate(Object obj)
		{
			if (!obj) return;
			GameObject go = obj as GameObject;
			if (go != null) { go.DestroyTree(); return; }
			Component c = obj as Component;
			if (c != null) {
				if (c is Transform) { Debug.LogError("Can't destroy Transform component of '" + c.name + "'."); return; }
				c.DestroyComponent();
				c.gameObject.m_Components.Remove(c);
				return;
			}
			obj.m_Destroyed = true;
		}

		public static Object FindObjectOfType(Type type)
		{
			List<GameObject> all = Host.s_Objects;
			for (int i = 0; i < all.Count; i++) {
				GameObject go = all[i];
				if (go.m_Destroyed || !go.activeInHierarchy) continue;
				if (type.IsInstanceOfType(go)) return go;
				foreach (Component c in go.m_Components)
					if (!c.m_Destroyed && type.IsInstanceOfType(c)) return c;
			}
			return null;
		}

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject;
			if ((object)go == null && target is Component) go = ((Component)target).gameObject;
			if ((object)go != null) go.m_DontDestroyOnLoad = true;
		}

		// ---- cloning ----
		static Object Clone(Object original, Vector3? position, Quaternion? rotation)
		{
			if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject srcGo = original as GameObject;
			Component srcComp = original as Component;
			if (srcComp != null) srcGo = srcComp.gameObject;
			if (srcGo == null) {
				// Objects outside the scene get a shallow MemberwiseClone, so reference fields of
				// the copy point at the original's values, whereas Unity copies an asset's
				// serialized data.
				Object copy = (Object)original.MemberwiseClone();
				copy.m_Id = ++s_NextId;
				copy.m_Name = original.m_Name + "(Clone)";
				Host.s_Assets.Add(copy);
				return copy;
			}
			var map = new Dictionary<Object, Object>();
			var pairs = new List<KeyValuePair<Component, Component>>();
			GameObject root = CloneStructure(srcGo, map, pairs);
			root.m_Name = srcGo.m_Name + "(Clone)";
			foreach (var p in pairs) CopyFields(p.Key, p.Value, map);
			root.transform.position = position.HasValue ? position.Value : srcGo.transform.position;
			root.transform.rotation = rotation.HasValue ? rotation.Value : srcGo.transform.rotation;
			root.RefreshTree();
			if (srcComp != null) return root.m_Components[srcGo.m_Components.IndexOf(srcComp)];
			return root;
		}

		static GameObject CloneStructure(GameObject src, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> pairs)
		{
			GameObject go = new GameObject(src.m_Name, src.transform is RectTransform);
			go.m_ActiveSelf = src.m_ActiveSelf;
			go.m_Tag = src.m_Tag;
			map[src] = go;
			Transform st = src.transform, t = go.transform;
			map[st] = t;
			t.m_LocalPosition = st.m_LocalPosition; t.m_LocalRotation = st.m_LocalRotation; t.m_LocalScale = st.m_LocalScale;
			pairs.Add(new KeyValuePair<Component, Component>(st, t));
			for (int i = 1; i < src.m_Components.Count; i++) {
				Component sc = src.m_Components[i];
				Component c = (Component)Activator.CreateInstance(sc.GetType(), true);
				c.m_GameObject = go;
				go.m_Components.Add(c);
				Behaviour sb = sc as Behaviour;
				if (sb != null) ((Behaviour)c).m_Enabled = sb.m_Enabled;
				map[sc] = c;
				pairs.Add(new KeyValuePair<Component, Component>(sc, c));
			}
			foreach (Transform child in st.m_Children) {
				GameObject cg = CloneStructure(child.gameObject, map, pairs);
				cg.transform.m_Parent = t;
				t.m_Children.Add(cg.transform);
			}
			return go;
		}

		static readonly Assembly s_Engine = typeof(Object).Assembly;

		// Unity's serialized fields: all of the stand-in's own (but [NonSerialized]), the public ones of the game's types.
		static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth = 0)
		{
			for (Type t = src.GetType(); t != typeof(object) && t != typeof(ValueType) && t != typeof(Object) && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(Transform); t = t.BaseType) {
				bool engine = t.Assembly == s_Engine;
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					// Non-public fields of the game's own types are never copied here. This holds
					// even for those Unity would serialize because they carry SerializeField, so
					// such fields keep their defaults in a clone.
					if (f.IsDefined(typeof(NonSerializedAttribute), false) || f.IsInitOnly || (!engine && !f.IsPublic)) continue;
					object v;
					if (CopyValue(f.GetValue(src), f.FieldType, engine, map, depth, out v)) f.SetValue(dst, v);
				}
			}
		}

		static bool IsSerializable(Type t, bool element)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
			if (t.IsArray) return !element && t.GetArrayRank() == 1 && IsSerializable(t.GetElementType(), true);
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return !element && IsSerializable(t.GetGenericArguments()[0], true);
			if (t.IsValueType && t.Assembly == s_Engine) return true;
			return !t.IsAbstract && !t.IsGenericType && t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(t);
		}

		// Copies a serialized value as Unity's serializer would: Objects re-pointed into the clone, containers and plain classes deep.
		static bool CopyValue(object v, Type type, bool engine, Dictionary<Object, Object> map, int depth, out object result)
		{
			result = v;
			if (!engine && !IsSerializable(type, false)) return false;
			if (v == null) return true;
			Object o = v as Object;
			if (o != null) { Object c; if (map.TryGetValue(o, out c)) result = c; return true; }
			Delegate d = v as Delegate;
			if (d != null) {
				// A listener on an object inside the copy is pointed at its counterpart, as Unity does.
				Object target = d.Target as Object, c;
				if (target != null && map.TryGetValue(target, out c)) result = Delegate.CreateDelegate(d.GetType(), c, d.Method);
				return true;
			}
			Type t = v.GetType();
			if (t.IsPrimitive || t.IsEnum || v is string || depth > 7) return true;
			if (t.IsArray) {
				Array a = (Array)v, b = Array.CreateInstance(t.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) { object e; if (CopyValue(a.GetValue(i), t.GetElementType(), engine, map, depth + 1, out e)) b.SetValue(e, i); }
				result = b;
				return true;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) {
				IList a = (IList)v, b = (IList)Activator.CreateInstance(t);
				Type et = t.GetGenericArguments()[0];
				foreach (object x in a) { object e; CopyValue(x, et, engine, map, depth + 1, out e); b.Add(e); }
				result = b;
				return true;
			}
			bool eng = t.Assembly == s_Engine;
			if (eng && t.IsValueType) return true;
			if (!eng && !t.IsDefined(typeof(SerializableAttribute), false)) return true;
			object copy = t.IsValueType ? v : t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
				? Activator.CreateInstance(t, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
			CopyFields(v, copy, map, depth + 1);
			result = copy;
			return true;
		}
	}
}
