/*
 * Converts QuartetOfDoubles and QuartetValue<T> to and from JSON with Json.NET. WriteJson emits
 * either null or an object keyed by side. ReadJson branches first on the current token (null,
 * start of object, or string) and then on the target type. QuartetOfDoubles goes to its own
 * parsers. Other types pass their first generic argument to a dispatcher that accepts only double
 * or double?. Object input is loaded whole into a JObject and read by key, string input is split
 * into four parts, and no state is kept between calls.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace FendeVio.Models;

/// <summary>
/// Writes QuartetValue as an object with left, top, right, bottom. Reads either that object or a
/// string of four space-separated numbers. Only double and double? inner types are supported.
/// </summary>
public class QuartetValueConverter : JsonConverter
{
    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
        // A null value becomes a JSON null token instead of an empty object.
        if (value == null)
        {
            writer.WriteNull();
            return;
        }
            
        // QuartetOfDoubles is written from its own members here, ahead of the generic-argument
        // lookup below.
        if (value is QuartetOfDoubles quartet)
        {
            writer.WriteStartObject();
            writer.WritePropertyName("left");
            writer.WriteValue(quartet.Left);
            writer.WritePropertyName("top");
            writer.WriteValue(quartet.Top);
            writer.WritePropertyName("right");
            writer.WriteValue(quartet.Right);
            writer.WritePropertyName("bottom");
            writer.WriteValue(quartet.Bottom);
            writer.WriteEndObject();
            return;
        }

        // Assumes the value is a generic QuartetValue; its first type argument picks the branch.
        var inner = value.GetType().GenericTypeArguments[0];
        // The object is opened before the inner type is checked, so an unsupported type throws
        // after the start of the object has already been written.
        writer.WriteStartObject();
            
        // Both supported branches write the same four keys in the same order; for double? a side
        // without a value is written as JSON null.
        if (inner == typeof(double))
        {
            var actual = (QuartetValue<double>) value;
            writer.WritePropertyName("left");
            writer.WriteValue(actual.Left);
            writer.WritePropertyName("top");
            writer.WriteValue(actual.Top);
            writer.WritePropertyName("right");
            writer.WriteValue(actual.Right);
            writer.WritePropertyName("bottom");
            writer.WriteValue(actual.Bottom);
        }
        else if (inner == typeof(double?))
        {
            var actual = (QuartetValue<double?>) value;
            writer.WritePropertyName("left");
            writer.WriteValue(actual.Left);
            writer.WritePropertyName("top");
            writer.WriteValue(actual.Top);
            writer.WritePropertyName("right");
            writer.WriteValue(actual.Right);
            writer.WritePropertyName("bottom");
            writer.WriteValue(actual.Bottom);
        }
        else
        {
            // Any other inner type, for example QuartetValue<int>, ends here.
            throw new JsonException($"Serialization of the QuartetValue<{inner.FullName}> is not yet supported by {nameof(QuartetValueConverter)}.");
        }

        // Closes the object opened above; only the two supported branches reach this line.
        writer.WriteEndObject();
    }

    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {
        // A null token yields null for every target type, including QuartetValue<double>, whose
        // sides themselves cannot be null.
        if (reader.TokenType == JsonToken.Null)
        {
            return null;
        }
            
        if (reader.TokenType == JsonToken.StartObject)
        {
            // QuartetOfDoubles has its own paths because its four values may not be null.
            if (objectType == typeof(QuartetOfDoubles))
            {
                // The reader is still on the start-object token, which the parser consumes.
                return ParseObjectToQuartetOfDoubles(reader);
            }
            // Any other target type is resolved by its first generic argument.
            return ParseObjectToGenericQuartetValue(reader, objectType);
        }
            
        if (reader.TokenType == JsonToken.String)
        {
            if (objectType == typeof(QuartetOfDoubles))
            {
                // The string form of QuartetOfDoubles is parsed by that type itself.
                return ReadStringToQuartetOfDoubles(reader);
            }
            // Despite the name, this parses the space-separated string form, not a JSON array.
            return ParseArrayToGenericQuartetValue(reader, objectType);
        }

        // Any other token, such as a number or array, is rejected.
        throw new JsonSerializationException($"Unexpected token at QuartetValue. Found {reader.TokenType} but expected \" or {{");
    }

    /// <summary>
    /// Each missing key throws, so all four sides must be present in the object.
    /// </summary>
    private QuartetOfDoubles ParseObjectToQuartetOfDoubles(JsonReader reader)
    {
        // JObject.Load consumes the whole object, leaving the reader on its end token as the
        // serializer expects after a converter returns.
        var o = JObject.Load(reader);
        // Keys are matched case-sensitively, so "Left" counts as missing and throws; keys other
        // than the four are ignored.
        return new QuartetOfDoubles
        {
            Left = (o["left"] ?? throw new NullReferenceException("The left value of the QuartetValue is null, but QuartetOfDoubles does not allow null values.")).Value<double>(),
            Top = (o["top"] ?? throw new NullReferenceException("The top value of the QuartetValue is null, but QuartetOfDoubles does not allow null values.")).Value<double>(),
            Right = (o["right"] ?? throw new NullReferenceException("The right value of the QuartetValue is null, but QuartetOfDoubles does not allow null values.")).Value<double>(),
            Bottom = (o["bottom"] ?? throw new NullReferenceException("The bottom value of the QuartetValue is null, but QuartetOfDoubles does not allow null values.")).Value<double>(),
        };
    }

    private static object ParseObjectToGenericQuartetValue(JsonReader reader, Type objectType)
    {
        var innerType = objectType.GenericTypeArguments[0];
        // The double? check comes first; each type resolves to exactly one branch because the
        // comparison is exact.
        if (innerType == typeof(double?))
        {
            return ReadObjectToQuartetValue<double?>(reader);
        }
        if (innerType == typeof(double))
        {
            return ReadObjectToQuartetValue<double>(reader);
        }
            
        throw new JsonSerializationException($"{nameof(QuartetValueConverter)} does not support the generic type '{innerType.FullName}'. The converter may be modified to add support.");
    }
        
    /// <summary>
    /// For nullable T a missing key gives null. For non-nullable T a missing key leaves that side
    /// at its default, and an explicit null throws.
    /// </summary>
    private static QuartetValue<T> ReadObjectToQuartetValue<T>(JsonReader reader)
    {
        // JObject.Load reads the whole object before any key is looked up, so the order of keys in
        // the JSON does not matter.
        var value = new QuartetValue<T>();
        var o = JObject.Load(reader);
        // GetUnderlyingType is non-null only for Nullable<X>, so double? takes this branch and
        // double the one below.
        if (Nullable.GetUnderlyingType(typeof(T)) != null)
        {
            if (o["left"] is { } left)
            {
                // An explicit JSON null here yields a null side, the same result as a missing key.
                value.Left = left.Value<T>();
            }
            else
            {
                value.Left = default;
            }
            if (o["top"] is { } top)
            {
                value.Top = top.Value<T>();
            }
            else
            {
                value.Top = default;
            }
            if (o["right"] is { } right)
            {
                value.Right = right.Value<T>();
            }
            else
            {
                value.Right = default;
            }
            if (o["bottom"] is { } bottom)
            {
                value.Bottom = bottom.Value<T>();
            }
            else
            {
                value.Bottom = default;
            }
        }
        else
        {
            // Missing keys are simply skipped in this branch; there is no else that resets the
            // side.
            if (o["left"] is { } left)
            {
                value.Left = left.Value<T>()
                    ?? throw new NullReferenceException("The 'left' value of the QuartetValue is null, but inner type is not nullable.");
            }
            if (o["top"] is { } top)
            {
                value.Top = top.Value<T>()
                    ?? throw new NullReferenceException("The 'top' value of the QuartetValue is null, but inner type is not nullable.");
            }
            if (o["right"] is { } right)
            {
                value.Right = right.Value<T>()
                    ?? throw new NullReferenceException("The 'right' value of the QuartetValue is null, but inner type is not nullable.");
            }
            if (o["bottom"] is { } bottom)
            {
                value.Bottom = bottom.Value<T>()
                    ?? throw new NullReferenceException("The 'bottom' value of the QuartetValue is null, but inner type is not nullable.");
            }
        }

        // Sides are filled independently, so a partial object such as {"left":1} still returns a
        // value.
        return value;
    }

    private static QuartetOfDoubles ReadStringToQuartetOfDoubles(JsonReader reader)
    {
        // A string token whose value is null returns null rather than throwing.
        var stringValue = (string)reader.Value;
        if (stringValue == null)
        {
            return null;
        }
        // The format rules for this type come from QuartetOfDoubles.Parse, not from the
        // single-space splitting used for the generic types below.
        return QuartetOfDoubles.Parse(stringValue);
    }

    private static object ParseArrayToGenericQuartetValue(JsonReader reader, Type objectType)
    {
        // The dispatch mirrors ParseObjectToGenericQuartetValue, but for the string form.
        var innerType = objectType.GenericTypeArguments[0];
        if (innerType == typeof(double?))
        {
            return ReadQuartetValueOfNullableDouble(reader);
        }
        if (innerType == typeof(double))
        {
            return ReadQuartetValueOfDouble(reader);
        }
            
        throw new JsonSerializationException($"{nameof(QuartetValueConverter)} does not support the generic type '{innerType.FullName}'. The converter may be modified to add support.");
    }

    private static QuartetValue<double> ReadQuartetValueOfDouble(JsonReader reader)
    {
        var stringValue = (string)reader.Value;
        // A null string throws a FormatException here, whereas the QuartetOfDoubles path returns
        // null and the double? path throws InvalidOperationException.
        if (stringValue == null)
        {
            throw new FormatException("Expected a quartet value but found null.");
        }
        // Splits on single spaces only, so "1  2 3 4" gives five parts and is rejected.
        // double.Parse uses the current culture.
        var arr = stringValue.Split(' ');
        // For example, "1.0 2.5 3000 4" splits into four parts and gives Left 1.0, Top 2.5, Right
        // 3000 and Bottom 4.
        if (arr.Length != 4)
        {
            throw new FormatException($"Invalid format for quartet of values. Value should be 4 numbers separated by spaces '1.0 2.5 3000 4' but got '{stringValue}'.");
        }
        // Parts map to the sides in the order left, top, right, bottom, the same order WriteJson
        // uses for keys.
        return new QuartetValue<double>
        {
            Left = double.Parse(arr[0]),
            Top = double.Parse(arr[1]),
            Right = double.Parse(arr[2]),
            Bottom = double.Parse(arr[3])
        };
    }

    private static QuartetValue<double?> ReadQuartetValueOfNullableDouble(JsonReader reader)
    {
        var stringValue = (string)reader.Value;

        // This guard applies to a string token whose value is null; other token types never reach
        // this method from ReadJson.
        if (stringValue == null)
        {
            throw new InvalidOperationException("Expected a string JSON token but got null. Ensure the next token is a string before calling this function.");
        }
        var arr = stringValue.Split(' ');
        // Four parts are required even when some of them are "null".
        if (arr.Length != 4)
        {
            throw new FormatException($"Invalid format for quartet of values. Value should be 4 numbers separated by spaces '1.0 2.5 3000 4' but got '{stringValue}'.");
        }

        // Each part may be the literal "null", so "1 null 3 null" gives Left 1, Top null, Right 3
        // and Bottom null; "NULL" is not matched and goes to double.Parse, which throws.
        return new QuartetValue<double?>
        {
            Left = arr[0] == "null" ? null : double.Parse(arr[0]),
            Top = arr[1] == "null" ? null : double.Parse(arr[1]),
            Right = arr[2] == "null" ? null : double.Parse(arr[2]),
            Bottom = arr[3] == "null" ? null : double.Parse(arr[3])
        };
    }

    /// <summary>
    /// Matches on the runtime name, which for a generic type carries an arity suffix; the match
    /// does not hold for QuartetOfDoubles by name alone.
    /// </summary>
    public override bool CanConvert(Type objectType)
    {
        // The comparison uses Name alone, with no namespace or assembly check, so any type whose
        // runtime name equals this string matches.
        return objectType.Name == "QuartetValue";
    }
}
