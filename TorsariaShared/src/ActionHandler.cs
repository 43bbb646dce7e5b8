/*
 * Runs a named action by finding a public method of the same name on a wrapped object through
 * reflection. The request body, if the method takes one parameter, is deserialized from JSON into
 * that parameter's type. The return value is then wrapped in a response stream: void methods give
 * an empty 200, byte arrays or tasks of byte arrays give binary content, and anything else is
 * serialized as camel-case JSON.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;

namespace Torsaria.Shared;

class ActionHandler
{
  readonly object _actions;

  public ActionHandler(object actions)
  {
    _actions = actions;
  }

  public async Task<ActionResponse> RunActionAsync(string action, Stream body)
  {
    // The action name "saveFile" becomes "SaveFile", so camel-case names from the UI match
    // Pascal-case method names.
    var methodName = GetName(action);
    var method = _actions.GetType().GetMethod(methodName);
    var param = method.GetParameters();
    // A one-parameter method needs a body; methods with two or more parameters are rejected before
    // invocation.
    object?[] props = param.Length switch
    {
      0 => Array.Empty<object>(),
      1 => GetProps(param[0], body ?? throw new Exception("No parameter passed from UI")),
      _ => throw new Exception($"Method \"{methodName}\" should have 0 or 1 parameters.")
    };
    var result = method.Invoke(_actions, props);
    if (method.ReturnType == typeof(void))
      return new(Stream.Null, "", 200);
    return result switch
    {
      byte[] bytes => GetBytes(bytes),
      Task<byte[]> task => GetBytes(await task),
      _ => GetJson(result)
    };
  }

  private static string GetName(string uri)
  {
    if (uri.Length == 0)
      throw new ArgumentException("Action name is empty", nameof(uri));
    // Only the first character changes; for "a", uri[1..] is empty and the result is "A".
    return char.ToUpper(uri[0]) + uri[1..];
  }

  private static object?[] GetProps(ParameterInfo param, Stream body)
  {
    using var reader = new StreamReader(body);
    var json = reader.ReadToEnd();
    var type = param.ParameterType;
    // A body of JSON "null" deserializes to null and raises this exception.
    var obj = JsonConvert.DeserializeObject(json, type) ?? throw new Exception($"Failed to deserialize to \"{type.Name}\".");
    return new object?[] { obj };
  }

  private static ActionResponse GetJson(object? result)
  {
    // Camel-case names mean a C# property Name reaches the page as name.
    var settings = new JsonSerializerSettings
    {
      ContractResolver = new CamelCasePropertyNamesContractResolver()
    };
    var json = JsonConvert.SerializeObject(result, settings);
    var bytes = System.Text.Encoding.UTF8.GetBytes(json);
    var stream = new MemoryStream(bytes);
    return new(stream, "application/json", 200);
  }

  private static ActionResponse GetBytes(byte[] bytes)
  {
    var stream = new MemoryStream(bytes);
    return new(stream, "application/octet-stream", 200);
  }
}
