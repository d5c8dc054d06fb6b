/*
 * Exposes a CLR single-dimensional array to Jint as an object whose prototype is the JavaScript
 * Array prototype. Get, GetOwnProperty, HasProperty and Set each first try to read the key as an
 * element index with TryGetIndex, then test it with IsLengthKey, and only then defer to the base
 * object. Element reads and writes go straight to the wrapped array on every access, so changes
 * made on either side are seen by the other. The length is reported as read-only and fixed, and
 * writes past the end fail.
 */
using Jint;
using Jint.Native;
using Jint.Native.Object;
using Jint.Runtime;
using Jint.Runtime.Descriptors;
using Jint.Runtime.Interop;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace App.Scripting;

/// <summary>
/// JavaScript object which wraps a CLR array.
/// </summary>
class ArrayWrapper : ObjectInstance, IObjectWrapper
{
    // Fields.
    readonly Array array;
    /// <summary>
    /// Element type of the wrapped array, used by Set to convert incoming values before storing
    /// them.
    /// </summary>
    readonly Type elementType;


    // Constructor.
    public ArrayWrapper(Engine engine, Array array) : base(engine)
    {
        this.array = array;
        // Every array type has an element type, so the null-forgiving operator holds here.
        this.elementType = array.GetType().GetElementType()!;
        // With the Array prototype in place, keys that are not indices or the length fall through
        // to base.Get and find the usual array methods there.
        this.Prototype = engine.Intrinsics.Array.PrototypeObject;
    }


    // Create descriptor of element.
    PropertyDescriptor CreateElementDescriptor(int index) =>
        new(JsValue.FromObject(this.Engine, this.array.GetValue(index)), true, true, true);


    // Create descriptor of length.
    PropertyDescriptor CreateLengthDescriptor() =>
        new(JsNumber.Create(this.array.Length), false, false, false);


    /// <inheritdoc/>
    public override JsValue Get(JsValue property, JsValue receiver)
    {
        if (TryGetIndex(property, out var index))
        {
            // TryGetIndex only yields non-negative indices, so only the upper bound is checked; an
            // out-of-range index gives undefined instead of falling through to the base object.
            if (index < this.array.Length)
                return JsValue.FromObject(this.Engine, this.array.GetValue(index));
            return JsValue.Undefined;
        }
        if (IsLengthKey(property))
            return JsNumber.Create(this.array.Length);
        return base.Get(property, receiver);
    }


    /// <inheritdoc/>
    public override IEnumerable<KeyValuePair<JsValue, PropertyDescriptor>> GetOwnProperties()
    {
        // Elements come first in index order, then the length entry under the key that IsLengthKey
        // recognises, then the base object's own properties.
        for (var i = 0; i < this.array.Length; ++i)
            yield return new(new JsString(i.ToString(CultureInfo.InvariantCulture)), this.CreateElementDescriptor(i));
        yield return new(new JsString(""), this.CreateLengthDescriptor());
        foreach (var property in base.GetOwnProperties())
            yield return property;
    }


    /// <inheritdoc/>
    public override PropertyDescriptor GetOwnProperty(JsValue property)
    {
        if (TryGetIndex(property, out var index))
        {
            if (index < this.array.Length)
                return this.CreateElementDescriptor(index);
            return PropertyDescriptor.Undefined;
        }
        if (IsLengthKey(property))
            return this.CreateLengthDescriptor();
        return base.GetOwnProperty(property);
    }


    /// <inheritdoc/>
    public override List<JsValue> GetOwnPropertyKeys(Types types = Types.String | Types.Symbol)
    {
        // The capacity covers one key per element plus the length key.
        var keys = new List<JsValue>(this.array.Length + 1);
        // Index and length keys are strings, so a request for symbol keys only gets just the base
        // object's keys.
        if ((types & Types.String) != 0)
        {
            for (var i = 0; i < this.array.Length; ++i)
                keys.Add(new JsString(i.ToString(CultureInfo.InvariantCulture)));
            keys.Add(new JsString(""));
        }
        keys.AddRange(base.GetOwnPropertyKeys(types));
        return keys;
    }


    /// <inheritdoc/>
    public override bool HasProperty(JsValue property)
    {
        if (TryGetIndex(property, out var index))
            return index < this.array.Length;
        if (IsLengthKey(property))
            return true;
        return base.HasProperty(property);
    }


    // Check whether given key is the length of array or not.
    static bool IsLengthKey(JsValue key) =>
        key.IsString() && key.AsString() == "";


    /// <inheritdoc/>
    public override bool Set(JsValue property, JsValue value, JsValue receiver)
    {
        if (TryGetIndex(property, out var index))
        {
            // The array cannot grow, so writing at or past the end is refused rather than added.
            if (index >= this.array.Length)
                return false;
            // If the converted value is not already of the element type, Convert.ChangeType adapts
            // it; for example a JavaScript 3 arrives as the double 3 and is stored as the int 3 in
            // an int[]. When no conversion exists, ChangeType throws.
            var element = value.ToObject();
            if (element != null && !this.elementType.IsInstanceOfType(element))
                element = Convert.ChangeType(element, this.elementType, CultureInfo.InvariantCulture);
            this.array.SetValue(element, index);
            return true;
        }
        // The length cannot be assigned.
        if (IsLengthKey(property))
            return false;
        return base.Set(property, value, receiver);
    }


    /// <inheritdoc/>
    public object Target => this.array;


    /// <inheritdoc/>
    public override object ToObject() => this.array;


    // Try getting element index from given key.
    static bool TryGetIndex(JsValue key, out int index)
    {
        if (key.IsNumber())
        {
            var number = key.AsNumber();
            // Only non-negative integral numbers that fit in an int count as indices; 1.5 or -1
            // return false and are then treated as ordinary property keys.
            if (number >= 0 && number <= int.MaxValue && double.IsInteger(number))
            {
                index = (int)number;
                return true;
            }
            index = -1;
            return false;
        }
        if (key.IsString())
        {
            var text = key.AsString();
            // NumberStyles.None rejects signs and whitespace, and the round-trip comparison
            // rejects non-canonical forms: "01" parses to 1, but "1" differs from "01", so it is
            // not an index.
            if (int.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out index)
                && index >= 0
                && index.ToString(CultureInfo.InvariantCulture) == text)
            {
                return true;
            }
        }
        // Non-canonical strings and keys that are neither numbers nor strings, such as symbols,
        // are not indices.
        index = -1;
        return false;
    }
}
