// Stand-in for Unity's Java bridge (UnityEngine): AndroidJavaObject, AndroidJavaClass and
// AndroidJavaException; written for this project, not Unity's code. A Java class name is looked up as
// the C# type of the same full name (nested classes with '$') in the loaded assemblies, and members
// are called by reflection, by name and argument count.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

namespace UnityEngine
{
    public sealed class AndroidJavaException : Exception
    {
        public AndroidJavaException(string message) : base(message)
        {
        }

        public AndroidJavaException(string message, Exception inner) : base(message, inner)
        {
        }
    }

    public class AndroidJavaObject : IDisposable
    {
        private const BindingFlags InstanceFlags = BindingFlags.Public | BindingFlags.Instance;
        private const BindingFlags StaticFlags = BindingFlags.Public | BindingFlags.Static;
        private static readonly Dictionary<string, Type> Classes = new Dictionary<string, Type>();

        private readonly Type _type;
        private readonly object _instance;

        /// <summary>Creates an instance of the class through the constructor taking args.</summary>
        public AndroidJavaObject(string className, params object[] args)
        {
            _type = FindClass(className);
            args = args ?? new object[0];
            object[] converted = null;
            ConstructorInfo ctor = Pick(_type.GetConstructors(), args, ref converted);
            if (ctor == null)
            {
                throw new AndroidJavaException("java.lang.NoSuchMethodError: no constructor with " + args.Length
                    + " arguments in class L" + className.Replace('.', '/') + ";");
            }
            _instance = Invoke(() => ctor.Invoke(converted));
        }

        protected AndroidJavaObject(Type type, object instance)
        {
            _type = type;
            _instance = instance;
        }

        public void Call(string methodName, params object[] args)
        {
            CallMethod(methodName, args, false);
        }

        public T Call<T>(string methodName, params object[] args)
        {
            return ToReturn<T>(CallMethod(methodName, args, false));
        }

        public void CallStatic(string methodName, params object[] args)
        {
            CallMethod(methodName, args, true);
        }

        public T CallStatic<T>(string methodName, params object[] args)
        {
            return ToReturn<T>(CallMethod(methodName, args, true));
        }

        public T Get<T>(string fieldName)
        {
            return ToReturn<T>(GetMember(fieldName, false));
        }

        public void Set<T>(string fieldName, T val)
        {
            SetMember(fieldName, val, false);
        }

        public T GetStatic<T>(string fieldName)
        {
            return ToReturn<T>(GetMember(fieldName, true));
        }

        public void SetStatic<T>(string fieldName, T val)
        {
            SetMember(fieldName, val, true);
        }

        public void Dispose()
        {
        }

        /// <summary>The C# type standing in for the Java class; throws as Unity does when the class is missing.</summary>
        protected static Type FindClass(string className)
        {
            lock (Classes)
            {
                Type type;
                if (Classes.TryGetValue(className, out type))
                {
                    return type;
                }
                string name = className.Replace('/', '.').Replace('$', '+');
                foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    type = assembly.GetType(name, false);
                    if (type != null)
                    {
                        Classes[className] = type;
                        return type;
                    }
                }
            }
            throw new AndroidJavaException("java.lang.ClassNotFoundException: " + className);
        }

        private object CallMethod(string methodName, object[] args, bool isStatic)
        {
            args = args ?? new object[0];
            object[] converted = null;
            MethodInfo method = null;
            if (isStatic || _instance != null)
            {
                var candidates = new List<MethodInfo>();
                foreach (MethodInfo m in _type.GetMethods(isStatic ? StaticFlags : InstanceFlags))
                {
                    if (m.Name == methodName)
                    {
                        candidates.Add(m);
                    }
                }
                method = Pick(candidates.ToArray(), args, ref converted);
            }
            if (method == null)
            {
                throw new AndroidJavaException("java.lang.NoSuchMethodError: no " + (isStatic ? "static" : "non-static")
                    + " method with name='" + methodName + "' and " + args.Length + " arguments in class L"
                    + _type.FullName.Replace('.', '/') + ";");
            }
            return Invoke(() => method.Invoke(isStatic ? null : _instance, converted));
        }

        private object GetMember(string name, bool isStatic)
        {
            object target = isStatic ? null : _instance;
            FieldInfo field = _type.GetField(name, isStatic ? StaticFlags : InstanceFlags);
            if (field != null && (isStatic || target != null))
            {
                return field.GetValue(target);
            }
            PropertyInfo property = _type.GetProperty(name, isStatic ? StaticFlags : InstanceFlags);
            if (property != null && property.CanRead && (isStatic || target != null))
            {
                return Invoke(() => property.GetValue(target));
            }
            throw NoSuchField(name, isStatic);
        }

        private void SetMember(string name, object value, bool isStatic)
        {
            object target = isStatic ? null : _instance;
            FieldInfo field = _type.GetField(name, isStatic ? StaticFlags : InstanceFlags);
            PropertyInfo property = field == null ? _type.GetProperty(name, isStatic ? StaticFlags : InstanceFlags) : null;
            Type memberType = field != null ? field.FieldType : property != null && property.CanWrite ? property.PropertyType : null;
            object converted;
            if (memberType == null || (!isStatic && target == null) || !TryConvert(value, memberType, out converted))
            {
                throw NoSuchField(name, isStatic);
            }
            if (field != null)
            {
                field.SetValue(target, converted);
            }
            else
            {
                Invoke(() =>
                {
                    property.SetValue(target, converted);
                    return null;
                });
            }
        }

        private AndroidJavaException NoSuchField(string name, bool isStatic)
        {
            return new AndroidJavaException("java.lang.NoSuchFieldError: no " + (isStatic ? "static" : "non-static")
                + " field with name='" + name + "' in class L" + _type.FullName.Replace('.', '/') + ";");
        }

        /// <summary>The candidate whose parameters take the arguments, preferring exact type matches.</summary>
        private static T Pick<T>(T[] candidates, object[] args, ref object[] converted) where T : MethodBase
        {
            T best = null;
            int bestScore = -1;
            foreach (T candidate in candidates)
            {
                ParameterInfo[] parameters = candidate.GetParameters();
                if (parameters.Length != args.Length)
                {
                    continue;
                }
                var values = new object[args.Length];
                int score = 0;
                bool fits = true;
                for (int i = 0; i < args.Length && fits; i++)
                {
                    object arg = Unwrap(args[i]);
                    fits = TryConvert(arg, parameters[i].ParameterType, out values[i]);
                    if (arg != null && arg.GetType() == parameters[i].ParameterType)
                    {
                        score++;
                    }
                }
                if (fits && score > bestScore)
                {
                    best = candidate;
                    bestScore = score;
                    converted = values;
                }
            }
            return best;
        }

        private static object Unwrap(object arg)
        {
            var wrapped = arg as AndroidJavaObject;
            return wrapped != null ? wrapped._instance : arg;
        }

        /// <summary>Java-like argument passing: references as they are, numbers widened or narrowed between primitives.</summary>
        private static bool TryConvert(object value, Type type, out object result)
        {
            value = Unwrap(value);
            result = value;
            if (value == null)
            {
                return !type.IsValueType || Nullable.GetUnderlyingType(type) != null;
            }
            if (type.IsInstanceOfType(value))
            {
                return true;
            }
            bool numeric = value is sbyte || value is byte || value is short || value is ushort || value is int
                || value is uint || value is long || value is ulong || value is float || value is double || value is char;
            if (numeric && type.IsPrimitive && type != typeof(bool))
            {
                result = Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
                return true;
            }
            return false;
        }

        private static T ToReturn<T>(object value)
        {
            if (typeof(AndroidJavaObject).IsAssignableFrom(typeof(T)))
            {
                if (value == null || value is T)
                {
                    return (T)value;
                }
                return (T)(object)new AndroidJavaObject(value.GetType(), value);
            }
            if (value == null)
            {
                return default(T);
            }
            if (value is T)
            {
                return (T)value;
            }
            if (typeof(T) == typeof(string))
            {
                return (T)(object)value.ToString();
            }
            object converted;
            if (TryConvert(value, typeof(T), out converted))
            {
                return (T)converted;
            }
            throw new AndroidJavaException("java.lang.ClassCastException: " + value.GetType().FullName + " cannot be cast to " + typeof(T).FullName);
        }

        /// <summary>Runs a reflective call; an exception thrown by the Java side comes out as an AndroidJavaException.</summary>
        private static object Invoke(Func<object> call)
        {
            try
            {
                return call();
            }
            catch (TargetInvocationException e)
            {
                Exception inner = e.InnerException ?? e;
                throw new AndroidJavaException(inner.GetType().FullName + ": " + inner.Message, inner);
            }
        }
    }

    /// <summary>A Java class: its static methods and fields.</summary>
    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(FindClass(className), null)
        {
        }
    }
}
