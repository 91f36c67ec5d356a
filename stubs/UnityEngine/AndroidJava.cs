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

    /// <summary>
    /// Unity's AndroidJavaObject is IDisposable and can be created from a class name with
    /// constructor arguments, but this one has neither. Its objects come only from AndroidJavaClass
    /// or from wrapping a returned value in ToReturn.
    /// </summary>
    public class AndroidJavaObject
    {
        private const BindingFlags InstanceFlags = BindingFlags.Public | BindingFlags.Instance;
        private const BindingFlags StaticFlags = BindingFlags.Public | BindingFlags.Static;
        private static readonly Dictionary<string, Type> Classes = new Dictionary<string, Type>();

        private readonly Type _type;
        private readonly object _instance;

        protected AndroidJavaObject(Type type, object instance)
        {
            _type = type;
            _instance = instance;
        }

        public void Call(string methodName, params object[] args)
        {
            CallMethod(methodName, args, false);
        }

        public void CallStatic(string methodName, params object[] args)
        {
            CallMethod(methodName, args, true);
        }

        public T CallStatic<T>(string methodName, params object[] args)
        {
            return ToReturn<T>(CallMethod(methodName, args, true));
        }

        public T GetStatic<T>(string fieldName)
        {
            FieldInfo field = _type.GetField(fieldName, StaticFlags);
            if (field == null)
            {
                throw new AndroidJavaException("java.lang.NoSuchFieldError: no static field with name='" + fieldName
                    + "' in class L" + _type.FullName.Replace('.', '/') + ";");
            }
            return ToReturn<T>(field.GetValue(null));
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
            // Unlike Unity, which builds a JNI signature from the argument types, this picks a
            // method by name and argument count. A non-static Call on an AndroidJavaClass has no
            // instance, so it always ends in NoSuchMethodError.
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
                // Convert.ChangeType checks ranges and rounds, which differs from a Java cast. For
                // example, 300 to byte throws an OverflowException before the call is made, and
                // that exception is not turned into an AndroidJavaException. Likewise 2.7 to int
                // gives 3, where Java truncates it to 2.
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
