/*
 * Extension helpers for appending an input filter to an Android text view, formatting and UTF-8
 * encoding strings, and walking object graphs by reflection. GetAllProperties supplies the
 * property list that both SetRandomValues and TrimEndValues iterate. For an interface, it also
 * gathers the properties of every inherited interface. SetRandomValues fills writable properties
 * with generated values, recursing into class-typed properties, arrays and List<T> items.
 * TrimEndValues strips trailing whitespace from string properties, recursing into List<T>
 * properties, writable arrays and list items. Both methods change the object they are given
 * instead of returning a copy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Android.Text;
using Android.Widget;

namespace System
{
    public static class Tools
	{
        /// <summary>
        /// Reads the current filters into a list and writes the whole array back, because filters
        /// are set as an array. The new filter goes after the existing ones and does not replace
        /// them.
        /// </summary>
        public static void AddFilter(this TextView textView, IInputFilter filter)
        {
            var list = textView.GetFilters().ToList();
            list.Add(filter);
            textView.SetFilters(list.ToArray());
        }

		/// <summary>
		/// A thin wrapper over string.Format. A placeholder index beyond the number of supplied
		/// parameters makes string.Format throw FormatException.
		/// </summary>
		public static string ToFormat(this string s, params string[] parameters)
		{
			return string.Format(s, parameters);
		}

		public static byte[] GetBytesUTF8(this string s)
		{
			return System.Text.Encoding.UTF8.GetBytes(s);
		}

        /// <summary>
        /// Non-interface types return their public instance properties directly. Interfaces are
        /// walked breadth-first over their inherited interfaces, collecting each one's properties.
        /// </summary>
        public static PropertyInfo[] GetAllProperties(this Type type)
        {
            if (type.IsInterface)
            {
                var propertyInfos = new List<PropertyInfo>();

                // considered stops an interface from being queued twice when it is reached through
                // several inheritance paths.
                var considered = new List<Type>();
                var queue = new Queue<Type>();
                considered.Add(type);
                queue.Enqueue(type);
                while (queue.Count > 0)
                {
                    var subType = queue.Dequeue();
                    // Derived interfaces before their bases (they inherit more), so that the bases end up first.
                    foreach (var subInterface in subType.GetInterfaces().OrderByDescending(i => i.GetInterfaces().Length))
                    {
                        if (considered.Contains(subInterface)) continue;

                        considered.Add(subInterface);
                        queue.Enqueue(subInterface);
                    }
                    var typeProperties = subType.GetProperties(BindingFlags.FlattenHierarchy
                        | BindingFlags.Public
                        | BindingFlags.Instance);
                    var newPropertyInfos = typeProperties
                        .Where(x => !propertyInfos.Contains(x));
                    // New properties go in at the front, so interfaces dequeued later, the bases,
                    // come before the starting interface in the result. The Contains filter keeps
                    // a property that is reached again from being added twice.
                    propertyInfos.InsertRange(0, newPropertyInfos);
                }
                return propertyInfos.ToArray();
            }
            else
                return type.GetProperties(BindingFlags.FlattenHierarchy
                    | BindingFlags.Public
                    | BindingFlags.Instance);
        }

        /// <summary>
        /// A List&lt;T&gt; is handled by recursing into each element. Any other object has each
        /// writable property set according to its type. Types not matched below, such as bool, long
        /// or enums, are left unchanged.
        /// </summary>
        public static void SetRandomValues(this object o)
		{
			// counter is local to each call, so numbering restarts at 0 in every nested object. It
			// advances only on strings, while DateTime reads its current value. For example,
			// string A, then DateTime D, then string B give A_0, now plus 1 day, and B_1.
			int counter = 0;
            if (o.GetType().IsGenericType && o.GetType().GetGenericTypeDefinition() == typeof(List<>))
            {
                foreach (var item in o as IList)
                {
                    SetRandomValues(item);
                }
            }
			else
			{
                foreach (var pi in GetAllProperties(o.GetType()))
                {
                    // Class-typed properties get a fresh instance from the parameterless
                    // constructor, which is filled recursively before being assigned.
                    // Activator.CreateInstance throws for a class that has no public parameterless
                    // constructor.
                    if (pi.PropertyType.IsClass && !pi.PropertyType.IsArray && pi.PropertyType != typeof(string) && pi.CanWrite)
                    {
                        var newinstance = Activator.CreateInstance(pi.PropertyType);
                        SetRandomValues(newinstance);
                        pi.SetValue(o, newinstance, null);
                    }
                    else
                    {
                        if (pi.CanWrite)
                        {
                            if (pi.PropertyType == typeof(string))
                            {
                                pi.SetValue(o, pi.Name + "_" + counter++, null);
                            }
                            else
                            {
                                if (pi.PropertyType == typeof(DateTime))
                                {
                                    pi.SetValue(o, DateTime.Now.AddDays(counter), null);
                                }

                                if (pi.PropertyType == typeof(int) || pi.PropertyType == typeof(short))
                                {
                                    // Next(0, 10000) excludes its upper bound and gives 0 to 9999.
                                    // Convert.ChangeType narrows this to short where needed, and
                                    // that range fits in a short.
                                    pi.SetValue(o, Convert.ChangeType(new Random().Next(0, 10000), pi.PropertyType), null);
                                }
                                if (pi.PropertyType == typeof(decimal))
                                {
                                    // Decimal division keeps two places, so 0 to 999999 becomes
                                    // 0.00 to 9999.99. For example, 123456 becomes 1234.56.
                                    decimal nombre = (decimal)new Random().Next(0, 1000000) / 100;
                                    pi.SetValue(o, nombre, null);
                                }
                                if (pi.PropertyType.IsArray)
                                {
                                    // Arrays land in this branch because the class test above
                                    // excludes them. Next(2, 10) gives 2 to 9 elements, and each
                                    // element type needs a parameterless constructor.
                                    int taillearray = new Random().Next(2, 10);
                                    // Passing a length to CreateInstance for an array type
                                    // allocates an array of that size. Arrays implement IList,
                                    // which allows assignment by index below.
                                    var array = (System.Collections.IList)Activator.CreateInstance(pi.PropertyType, taillearray);
                                    for (int i = 0; i < taillearray; i++)
                                    {
                                        var objet = Activator.CreateInstance(pi.PropertyType.GetElementType());
                                        SetRandomValues(objet);
                                        array[i] = objet;
                                    }
                                    pi.SetValue(o, array, null);
                                }

                            }
                        }
                    }
                }
            }
		}

        /// <summary>
        /// Only writable string properties are trimmed, and only List&lt;T&gt; properties, writable
        /// arrays and list items are recursed into. Other class-typed properties are not visited.
        /// </summary>
        public static void TrimEndValues(this object o)
        {
            if (o.GetType().IsGenericType && o.GetType().GetGenericTypeDefinition() == typeof(List<>))
            {
                foreach (var item in o as IList)
                {
                    // Null list items are skipped, because the recursive call reads o.GetType().
                    if (item != null)
                        TrimEndValues(item);
                }
            }
            else
            {
                foreach (var pi in GetAllProperties(o.GetType()))
                {
                    // List<T> properties match here whether or not they have a setter, since the
                    // list is only read and its items are changed in place.
                    if (pi.PropertyType.IsClass 
                        && !pi.PropertyType.IsArray 
                        && pi.PropertyType != typeof(string) 
                        && pi.PropertyType.IsConstructedGenericType && pi.PropertyType.GetGenericTypeDefinition() == typeof(List<>))
                    {
                        var list = pi.GetValue(o);
                        if(list != null)
                            TrimEndValues(list);
                    }
                    else
                    {
                        if (pi.CanWrite)
                        {
                            if (pi.PropertyType == typeof(string))
                            {
                                // Null strings are left alone. TrimEnd removes only trailing
                                // whitespace, so "  abc  " becomes "  abc".
                                var v = (string)pi.GetValue(o, null);
                                if (v != null)
                                    pi.SetValue(o, v.TrimEnd(), null);
                            }
                            else
                            {
                                if (pi.PropertyType.IsArray)
                                {
                                    var v = (Array)pi.GetValue(o);
                                    if (v != null)
                                    {
                                        foreach (var item in v)
                                        {
                                            if (item != null)
                                                TrimEndValues(item);
                                        }
                                    }
                                }
                                else
                                if (pi.PropertyType.IsConstructedGenericType && pi.PropertyType.GetGenericTypeDefinition() == typeof(List<>))
                                {
                                    var v = pi.GetValue(o) as IList;
                                    foreach (var item in v)
                                    {
                                        TrimEndValues(item);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }

}
