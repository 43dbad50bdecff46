// Plays WMI's part for the providers in Providers.dll: finds a class by its [ManagementEntity] Name
// and enumerates, binds, calls tasks on or configures it, as the WMI service would for a client.
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management.Instrumentation;
using System.Reflection;

/// <summary>
/// Each command takes the class name from args[1], maps its text arguments onto provider members by
/// reflection, and prints results as Name = value lines, exiting with 0 on success and 1 on any
/// error.
/// </summary>
static class Program
{
    const string Usage = "usage: wmi enum <Class> | get <Class> [key ...] | call <Class>[=<key>] <Task> [arg ...] | set <Class> <Property> <value>";

    static int Main(string[] args)
    {
        try
        {
            if (args.Length < 2)
                throw new ArgumentException(Usage);
            // Splits only at the first '=', so "Class=a=b" gives the class "Class" and the single
            // key "a=b"; only the call command reads the key part.
            string[] target = args[1].Split(new[] { '=' }, 2);
            // The class is looked up before the command is checked, so an unknown class fails even
            // when the command word is also wrong.
            Type type = FindClass(target[0]);
            switch (args[0])
            {
                case "enum":
                    // Puts a blank line between instances, with none before the first or after the
                    // last.
                    string separator = "";
                    foreach (object instance in Enumerate(type))
                    {
                        Console.Write(separator);
                        Print(instance);
                        separator = Environment.NewLine;
                    }
                    break;
                case "get":
                    // The keys for get are the arguments after the class name; a "=key" suffix on
                    // the class is ignored here.
                    Print(Bind(type, args.Skip(2).ToArray()));
                    break;
                case "call":
                    if (args.Length < 3)
                        throw new ArgumentException(Usage);
                    Call(type, target.Skip(1).ToArray(), args[2], args.Skip(3).ToArray());
                    break;
                case "set":
                    if (args.Length != 4)
                        throw new ArgumentException(Usage);
                    // The set command accepts only configuration properties, although Print also
                    // shows key and probe properties.
                    PropertyInfo property = Properties(type).FirstOrDefault(p => p.Name == args[2] && p.IsDefined(typeof(ManagementConfigurationAttribute), true));
                    if (property == null)
                        throw new ArgumentException(type.Name + " has no configuration property " + args[2]);
                    // Binding with no keys works for a singleton or for a bind member whose
                    // parameters all have defaults; otherwise Arguments throws "missing argument".
                    object singleton = Bind(type, new string[0]);
                    property.SetValue(singleton, Parse(args[3], property.PropertyType));
                    // Reads the property back, so the output shows what the provider kept rather
                    // than what was typed.
                    Console.WriteLine(property.Name + " = " + Format(property.GetValue(singleton)));
                    break;
                default:
                    throw new ArgumentException(Usage);
            }
            return 0;
        }
        catch (Exception e)
        {
            // Reflection wraps a provider's exception in TargetInvocationException, so this
            // unwraps it to report the provider's own error.
            while (e is TargetInvocationException && e.InnerException != null)
                e = e.InnerException;
            Console.Error.WriteLine("error: " + e.GetType().FullName + ": " + e.Message);
            return 1;
        }
    }

    static Type FindClass(string name)
    {
        // Providers.dll is loaded from the executable's directory, not the current directory.
        Assembly providers = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Providers.dll"));
        Type[] types;
        try { types = providers.GetTypes(); }
        catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
        // The first type whose entity Name matches, ignoring case, wins; attributes are not
        // inherited here.
        Type type = types.FirstOrDefault(t => t.GetCustomAttributes(typeof(ManagementEntityAttribute), false)
            .Cast<ManagementEntityAttribute>().Any(a => string.Equals(a.Name, name, StringComparison.OrdinalIgnoreCase)));
        if (type == null)
            throw new ArgumentException("no WMI class named " + name + " in Providers.dll");
        return type;
    }

    static bool IsSingleton(Type type)
    {
        return type.GetCustomAttributes(typeof(ManagementEntityAttribute), false).Cast<ManagementEntityAttribute>().Any(a => a.Singleton);
    }

    static IEnumerable Enumerate(Type type)
    {
        if (IsSingleton(type))
            return new[] { Bind(type, new string[0]) };
        MethodInfo enumerator = type.GetMethods(BindingFlags.Public | BindingFlags.Static)
            .FirstOrDefault(m => m.IsDefined(typeof(ManagementEnumeratorAttribute), false));
        if (enumerator == null)
            throw new ArgumentException(type.Name + " has no [ManagementEnumerator] method");
        // A null result from the enumerator is treated as an empty enumeration and prints nothing.
        return (IEnumerable)enumerator.Invoke(null, null) ?? new object[0];
    }

    /// <summary>Runs the [ManagementBind] constructor or static method with the keys by position.</summary>
    static object Bind(Type type, string[] keys)
    {
        // Constructors are searched before static methods, so a marked constructor wins over a
        // marked static method.
        MethodBase bind = type.GetConstructors().Cast<MethodBase>()
            .Concat(type.GetMethods(BindingFlags.Public | BindingFlags.Static))
            .FirstOrDefault(m => m.IsDefined(typeof(ManagementBindAttribute), false));
        if (bind == null)
            throw new ArgumentException(type.Name + " has no [ManagementBind] member");
        object[] values = Arguments(bind.GetParameters(), keys);
        return bind is ConstructorInfo ctor ? ctor.Invoke(values) : bind.Invoke(null, values);
    }

    static void Call(Type type, string[] key, string task, string[] args)
    {
        MethodInfo method = type.GetMethods(BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance)
            .FirstOrDefault(m => m.Name == task && m.IsDefined(typeof(ManagementTaskAttribute), false));
        if (method == null)
            throw new ArgumentException(type.Name + " has no task " + task);
        object target = null;
        if (!method.IsStatic)
        {
            // An instance task on a singleton binds with no keys; any other class needs the "=key"
            // form.
            if (key.Length == 0 && !IsSingleton(type))
                throw new ArgumentException(task + " runs on an instance: call <Class>=<key> " + task);
            target = Bind(type, key);
        }
        ParameterInfo[] parameters = method.GetParameters();
        object[] values = Arguments(parameters, args);
        // Invoke writes out and ref results back into values, which the loop below prints.
        object result = method.Invoke(target, values);
        if (method.ReturnType != typeof(void))
            Console.WriteLine("return = " + Format(result));
        // Both ref and out parameters are by-ref, so each one is printed after the call.
        for (int i = 0; i < parameters.Length; i++)
            if (parameters[i].ParameterType.IsByRef)
                Console.WriteLine(parameters[i].Name + " = " + Format(values[i]));
    }

    /// <summary>Converts the given texts to the parameters' types by position; out parameters take none.</summary>
    static object[] Arguments(ParameterInfo[] parameters, string[] texts)
    {
        // Out parameters take no text. For (int a, out string b, int c = 5) with texts ["1"],
        // values become [1, null, 5].
        ParameterInfo[] inputs = parameters.Where(p => !p.IsOut).ToArray();
        if (texts.Length > inputs.Length)
            throw new ArgumentException("too many arguments: expected " + string.Join(", ", inputs.Select(p => p.Name)));
        object[] values = new object[parameters.Length];
        int next = 0;
        for (int i = 0; i < parameters.Length; i++)
        {
            ParameterInfo p = parameters[i];
            if (p.IsOut)
                continue;
            if (next < texts.Length)
                values[i] = Parse(texts[next++], p.ParameterType);
            else if (p.HasDefaultValue)
                values[i] = p.DefaultValue;
            else
                throw new ArgumentException("missing argument " + p.Name);
        }
        return values;
    }

    /// <summary>A text "@file" stands for that file's text.</summary>
    static object Parse(string text, Type type)
    {
        // Any text starting with '@' is taken as a file path; there is no way to pass a literal
        // leading '@'.
        if (text.StartsWith("@"))
            text = File.ReadAllText(text.Substring(1));
        // A ref parameter's type is by-ref, so its element type is parsed instead.
        if (type.IsByRef)
            type = type.GetElementType();
        // Enum names match without regard to case.
        if (type.IsEnum)
            return Enum.Parse(type, text, true);
        // A Nullable<T> target is converted as T, with invariant culture, so "1.5" becomes 1.5
        // whatever the machine's locale.
        return Convert.ChangeType(text, Nullable.GetUnderlyingType(type) ?? type, CultureInfo.InvariantCulture);
    }

    static PropertyInfo[] Properties(Type type)
    {
        return type.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p =>
            p.IsDefined(typeof(ManagementKeyAttribute), true) || p.IsDefined(typeof(ManagementProbeAttribute), true)
            || p.IsDefined(typeof(ManagementConfigurationAttribute), true)).ToArray();
    }

    static void Print(object instance)
    {
        foreach (PropertyInfo property in Properties(instance.GetType()))
            Console.WriteLine(property.Name + " = " + Format(property.GetValue(instance)));
    }

    static string Format(object value)
    {
        // Byte arrays print as plain hex, for example {0x0A, 0xFF} as "0AFF". This test must come
        // before the IEnumerable test, since a byte array is enumerable.
        if (value is byte[] bytes)
            return BitConverter.ToString(bytes).Replace("-", "");
        // Strings are excluded because they enumerate as characters. Nested collections are
        // formatted recursively.
        if (value is IEnumerable items && !(value is string))
            return string.Join(", ", items.Cast<object>().Select(Format));
        // A null value formats as an empty string.
        return Convert.ToString(value, CultureInfo.InvariantCulture);
    }
}
