/*
 * Stands in for the JavaScript app that loads this Windows Runtime component and calls its classes.
 * Each line of standard input is one call, a JSON array: the class name in WLWin8Native, the
 * method, then the arguments. A static method is called on the class; an instance method on the
 * object that the class's last static call returned, else on one new object kept for later calls.
 * Each result is printed as one JSON line, a failed call as an error line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Windows.Foundation;
using WLWin8Native;

class Program
{
    static void Main()
    {
        Dictionary<Type, Object> instances = new Dictionary<Type, Object>();
        String line;
        while ((line = Console.ReadLine()) != null)
        {
            if (line.Trim().Length == 0)
                continue;
            try
            {
                Console.WriteLine(JsonConvert.SerializeObject(call(JArray.Parse(line), instances)));
            }
            catch (Exception e)
            {
                while ((e is TargetInvocationException || e is AggregateException) && e.InnerException != null)
                    e = e.InnerException;
                Console.WriteLine(JsonConvert.SerializeObject(new { error = e.Message }));
            }
        }
    }

    static Object call(JArray line, Dictionary<Type, Object> instances)
    {
        Type type = typeof(PluginResult2).Assembly.GetType("WLWin8Native." + (String)line[0], true);
        JToken[] arguments = line.Skip(2).ToArray();
        MethodInfo method = type.GetMethods().FirstOrDefault(m => m.Name == (String)line[1] && m.GetParameters().Length == arguments.Length);
        if (method == null)
            throw new MissingMethodException(type.Name, (String)line[1] + " with " + arguments.Length + " arguments");
        Object[] values = method.GetParameters().Select((parameter, i) => convert(arguments[i], parameter.ParameterType)).ToArray();

        Object target = null;
        if (!method.IsStatic && !instances.TryGetValue(type, out target))
            instances[type] = target = Activator.CreateInstance(type);
        Object result = method.Invoke(target, values);
        if (method.IsStatic && type.IsInstanceOfType(result))
            instances[type] = result;

        if (result is IAsyncOperation<PluginResult2> operation)
            result = operation.AsTask().Result;
        if (result is PluginResult2 pluginResult)
            return new { status = pluginResult.status.ToString(), message = pluginResult.message };
        return result;
    }

    // Strings, LogLevel names, numbers, booleans and JSON objects; a JSON value given for a string
    // is handed on as its text.
    static Object convert(JToken argument, Type type)
    {
        if (type == typeof(String) && argument.Type != JTokenType.String && argument.Type != JTokenType.Null)
            return argument.ToString(Formatting.None);
        return argument.ToObject(type);
    }
}
