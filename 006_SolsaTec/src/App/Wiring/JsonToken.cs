/*
 * Represents a single JSON token as an immutable value: a kind, plus text for property names and
 * strings or a number for numbers. The eight kinds with no payload are shared instances exposed
 * through static properties, while property names, strings and numbers are built by factory
 * methods. Equality and hashing both use kind, text and number, so separately created tokens with
 * the same content are equal and hash alike. ToString picks a rendering per kind from StringTable.
 */
using System;
using System.Runtime.CompilerServices;

namespace App.Wiring
{
    internal sealed class JsonToken : IEquatable<JsonToken>
    {
        /// <summary>
        /// Always set by the constructor; selects which of text and number carry meaning.
        /// </summary>
        private readonly TokenKind kind;
        /// <summary>
        /// Holds content only for PropertyName and String tokens and is null for every other kind.
        /// </summary>
        private readonly string text;
        /// <summary>
        /// Holds content only for Number tokens; the other kinds keep the 0.0 default.
        /// </summary>
        private readonly double number;
        /// <summary>
        /// GetHashCode casts the kind to int, so reordering these members changes the hash of every
        /// token.
        /// </summary>
        internal enum TokenKind
        {
            Null2,
            False2,
            True2,
            String,
            Number,
            PropertyName,
            StartObject2,
            EndObject2,
            StartArray2,
            EndArray2,
            EndDocument2
        };
        /// <summary>
        /// Private so tokens come only from the singletons and factories; the default arguments
        /// give payload-less kinds null text and 0.0.
        /// </summary>
        private JsonToken(TokenKind kind, string text = null, double number = 0.0)
        {
            this.kind = kind;
            this.text = text;
            this.number = number;
        }
        /// <summary>
        /// Built once and reused, so a caller asking for a structural or literal token never
        /// allocates.
        /// </summary>
        private static readonly JsonToken nullToken = new JsonToken(JsonToken.TokenKind.Null2);
        private static readonly JsonToken falseToken = new JsonToken(JsonToken.TokenKind.False2);
        private static readonly JsonToken trueToken = new JsonToken(JsonToken.TokenKind.True2);
        private static readonly JsonToken startObjectToken = new JsonToken(JsonToken.TokenKind.StartObject2);
        private static readonly JsonToken endObjectToken = new JsonToken(JsonToken.TokenKind.EndObject2);
        private static readonly JsonToken startArrayToken = new JsonToken(JsonToken.TokenKind.StartArray2);
        private static readonly JsonToken endArrayToken = new JsonToken(JsonToken.TokenKind.EndArray2);
        private static readonly JsonToken endDocumentToken = new JsonToken(JsonToken.TokenKind.EndDocument2);
        internal static JsonToken Null
        {
            get
            {
                return JsonToken.nullToken;
            }
        }
        internal static JsonToken False
        {
            get
            {
                return JsonToken.falseToken;
            }
        }
        internal static JsonToken True
        {
            get
            {
                return JsonToken.trueToken;
            }
        }
        internal static JsonToken StartObject
        {
            get
            {
                return JsonToken.startObjectToken;
            }
        }
        internal static JsonToken EndObject
        {
            get
            {
                return JsonToken.endObjectToken;
            }
        }
        internal static JsonToken StartArray
        {
            get
            {
                return JsonToken.startArrayToken;
            }
        }
        internal static JsonToken EndArray
        {
            get
            {
                return JsonToken.endArrayToken;
            }
        }
        internal static JsonToken EndDocument
        {
            get
            {
                return JsonToken.endDocumentToken;
            }
        }
        /// <summary>
        /// The name is not checked, so a null name yields a PropertyName token whose Text is null.
        /// </summary>
        internal static JsonToken CreatePropertyName(string propertyName)
        {
            return new JsonToken(JsonToken.TokenKind.PropertyName, propertyName);
        }
        internal static JsonToken CreateString(string value)
        {
            return new JsonToken(JsonToken.TokenKind.String, value);
        }
        /// <summary>
        /// Text stays null, so Number tokens compare on kind and value alone.
        /// </summary>
        internal static JsonToken CreateNumber(double value)
        {
            return new JsonToken(JsonToken.TokenKind.Number, null, value);
        }
        internal JsonToken.TokenKind Kind
        {
            get
            {
                return this.kind;
            }
        }
        internal string Text
        {
            get
            {
                return this.text;
            }
        }
        internal double Number
        {
            get
            {
                return this.number;
            }
        }
        /// <summary>
        /// For a null or a non-JsonToken argument, the cast yields null and the typed Equals
        /// returns false.
        /// </summary>
        public override bool Equals(object obj)
        {
            return this.Equals(obj as JsonToken);
        }
        public override int GetHashCode()
        {
            // Combines the three fields that Equals compares, starting at 17 with a factor of 31.
            // Example: a Number token (kind 4) with value 0.0 gives ((527 + 4) * 31 + 0) * 31 + 0
            // = 510291.
            return ((17 * 31 + (int)this.kind) * 31 + ((this.text != null) ? this.text.GetHashCode() : 0)) * 31 + this.number.GetHashCode();
        }
        public override string ToString()
        {
            switch (this.kind)
            {
                case JsonToken.TokenKind.Null2:
                    return StringTable.ReadString(26799);
                case JsonToken.TokenKind.True2:
                    return StringTable.ReadString(34433);
                case JsonToken.TokenKind.False2:
                    return StringTable.ReadString(34422);
                case JsonToken.TokenKind.PropertyName:
                    return StringTable.ReadString(39180) + this.text + StringTable.ReadString(2511);
                case JsonToken.TokenKind.String:
                    return StringTable.ReadString(39193) + this.text + StringTable.ReadString(2511);
                case JsonToken.TokenKind.Number:
                    // string.Format uses the current culture, so the decimal separator in this
                    // text can vary between machines.
                    return string.Format(StringTable.ReadString(39208), this.number);
                case JsonToken.TokenKind.StartObject2:
                    return StringTable.ReadString(39233);
                case JsonToken.TokenKind.EndObject2:
                    return StringTable.ReadString(39258);
                case JsonToken.TokenKind.StartArray2:
                    return StringTable.ReadString(39279);
                case JsonToken.TokenKind.EndArray2:
                    return StringTable.ReadString(39302);
                case JsonToken.TokenKind.EndDocument2:
                    return StringTable.ReadString(39321);
                // Reached only when the kind holds a value outside the declared enum members, for
                // example an integer cast to TokenKind.
                default:
                    throw new InvalidOperationException(string.Format(StringTable.ReadString(39346), this.kind));
            }
        }
        public bool Equals(JsonToken other)
        {
            // Because the class does not overload ==, the null test is a reference check. Strings
            // are compared by value, and double.Equals treats NaN as equal to NaN, which matches
            // the hash code.
            return other != null && other.kind == this.kind && other.text == this.text && other.number.Equals(this.number);
        }
    }
}
