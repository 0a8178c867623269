/*
 * Immutable two-value holder with value-based equality, so pairs whose components match compare
 * equal and hash alike.
 */
using System;
using System.Collections.Generic;

internal sealed class Pair<T0, T1>
{
    public T0 Value { get; }

    public T1 Text { get; }

    public Pair(T0 value, T1 text)
    {
        Value = value;
        Text = text;
    }

    public override bool Equals(object? obj)
    {
        // The as cast gives null for a null argument or any other type, so Equals returns false
        // there.
        var other = obj as Pair<T0, T1>;
        return ReferenceEquals(this, other)
            || other != null
                && EqualityComparer<T0>.Default.Equals(Value, other.Value)
                && EqualityComparer<T1>.Default.Equals(Text, other.Text);
    }

    public override int GetHashCode()
    {
        unchecked
        {
            // Unchecked lets the multiply-and-add hash wrap on overflow instead of throwing.
            return (-1550722978 * -1521134295 + EqualityComparer<T0>.Default.GetHashCode(Value!)) * -1521134295
                + EqualityComparer<T1>.Default.GetHashCode(Text!);
        }
    }

    public override string ToString()
    {
        return string.Format((IFormatProvider?)null, "{{ Value = {0}, Text = {1} }}", Value?.ToString(), Text?.ToString());
    }
}
