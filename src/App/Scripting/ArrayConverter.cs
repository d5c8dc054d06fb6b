using Jint;
using Jint.Native;
using Jint.Runtime.Interop;
using System;

namespace App.Scripting;

/// <summary>
/// Converter to expose single-dimensional CLR arrays as JavaScript arrays.
/// </summary>
class ArrayConverter : IObjectConverter
{
    /// <summary>
    /// Default instance.
    /// </summary>
    public static readonly ArrayConverter Instance = new();


    // Constructor.
    ArrayConverter()
    { }


    /// <inheritdoc/>
    public bool TryConvert(Engine engine, object value, out JsValue result)
    {
        // Only single-dimensional, zero-based arrays are wrapped. Multi-dimensional and other
        // arrays are left to the engine's other conversions.
        if (value is Array array && value.GetType().IsSZArray)
        {
            result = new ArrayWrapper(engine, array);
            return true;
        }
        result = JsValue.Undefined;
        return false;
    }
}
