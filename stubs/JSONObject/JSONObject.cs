// Stands in for JSONObject (the Unity JSON library by Matt Schoen / Defective Studios), global namespace:
// parses JSON text into a tree of JSONObject values and prints it back. The reading and printing are
// Facebook.MiniJSON's (System.Text.Json underneath); a JSONObject wraps the value MiniJSON gives.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Facebook.MiniJSON;

public class JSONObject
{
    // Dictionary<string, object>, List<object>, long, double, bool, string or null.
    readonly object value;

    // The text of a string value; null for any other value.
    public string str;
    // The value of a number; 0 for any other value.
    public float f;

    JSONObject(object value)
    {
        this.value = value;
        str = value as string;
        f = value is long whole ? whole : value is double d ? (float)d : 0;
    }

    // Malformed text gives a null value (Count -1); a trailing comma is let pass, as the library does. Strict: the
    // text must be an object or an array. No caller limits the depth: maxDepth and storeExcessLevels are not used.
    public JSONObject(string text, int maxDepth = -2, bool storeExcessLevels = false, bool strict = false)
        : this(Json.Deserialize(text) is var parsed && (!strict || parsed is ICollection) ? parsed : null)
    {
    }

    internal bool IsArray => value is List<object>;

    // Number of items of an array or fields of an object; -1 for any other value.
    public int Count => value is ICollection container ? container.Count : -1;

    // The item (or field, in order) at index; null when out of range or not a container.
    public JSONObject this[int index]
    {
        get
        {
            List<object> items = value as List<object> ?? (value as Dictionary<string, object>)?.Values.ToList();
            return items != null && index >= 0 && index < items.Count ? new JSONObject(items[index]) : null;
        }
    }

    // The value of the field name; null when absent or when this is not an object.
    public JSONObject GetField(string name) =>
        value is Dictionary<string, object> fields && fields.TryGetValue(name, out object field) ? new JSONObject(field) : null;

    // The value as compact JSON text (booleans print as true/false).
    public override string ToString() => Json.Serialize(value);
}
