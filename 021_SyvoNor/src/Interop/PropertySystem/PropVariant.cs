/*
 * Wraps a native property variant in a managed class whose explicit layout puts a type tag at
 * offset 0 and overlapping value fields from offset 8, so the object itself can be passed to the
 * ole32 and propsys calls. The object constructor sorts an input value into null, COM object,
 * nested PropVariant, char arrays, arrays, MemoryPropertyStore, other enumerables or scalars, then
 * writes the matching field and tag. Arrays and enumerables end in Init(Array, Type,
 * PropertyType), which copies elements into CoTaskMem storage recorded in _ca. Value reads back by
 * switching on the tag, with vector tags decoded in LookupVectorArrayType. Native memory allocated
 * here is handed to PropVariantClear by Dispose or the finalizer on Windows.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using FILETIME = System.Runtime.InteropServices.ComTypes.FILETIME;

namespace SyvoNor.Interop.PropertySystem
{
    /// <summary>
    /// Provides a managed mapping for the Win32 PROPVARIANT structure. PROPVARIANTS
    ///  are containers for variant data types.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public sealed class PropVariant : IDisposable
    {

        /// <summary>
        /// Type tag. The value fields below all overlay the bytes from offset 8, so writing one
        /// field changes what the others read; only the field matching this tag holds a meaningful
        /// value.
        /// </summary>
        [FieldOffset(0)] private PropertyType _varType;
        /// <summary>
        /// Pointer member, used for CoTaskMem strings, Guid storage and interface pointers.
        /// </summary>
        [FieldOffset(8)] private IntPtr _ptrValue;
        [FieldOffset(8)] private int _int32Value;
        [FieldOffset(8)] private uint _uint32Value;
        [FieldOffset(8)] private byte _byteValue;
        [FieldOffset(8)] private sbyte _sbyteValue;
        [FieldOffset(8)] private short _int16Value;
        [FieldOffset(8)] private ushort _uint16Value;
        [FieldOffset(8)] private long _int64Value;
        [FieldOffset(8)] private ulong _uint64Value;
        [FieldOffset(8)] private double _doubleValue;
        [FieldOffset(8)] private float _floatValue;
        /// <summary>
        /// Boolean stored as a 16-bit value: -1 for true and 0 for false.
        /// </summary>
        [FieldOffset(8)] private short _boolValue;
        [FieldOffset(8)] private FILETIME _filetime;
        /// <summary>
        /// Element count and data pointer, used by vector tags and by VT_BLOB.
        /// </summary>
        [FieldOffset(8)] private BlobInfo _ca;
        [FieldOffset(0)] private decimal _decVal;

        /// <summary>
        /// Writes a file-time value and its tag directly into the passed instance, which is why the
        /// constructor passes this.
        /// </summary>
        [DllImport("propsys.dll", EntryPoint = "InitPropVariantFromFileTime")]
        private static extern int InitPropVariantFromFileTime(ref long fileTime, [Out] PropVariant propVar);

        /// <summary>
        /// Raw byte copy, used between pinned managed arrays and native vector storage in both
        /// directions.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "RtlMoveMemory")]
        private static extern void RtlMoveMemory(IntPtr dest, IntPtr source, int length);

        /// <summary>
        /// Frees the native memory the variant references and resets it; Dispose relies on this to
        /// release the strings, Guid blocks and vectors allocated here.
        /// </summary>
        [DllImport("ole32.dll", EntryPoint = "PropVariantClear")]
        private static extern int PropVariantClear([In, Out] PropVariant propVar);

        /// <summary>
        /// Initializes a new instance of the <see cref="PropVariant"/> class.
        /// A PropVariant created with no arguments is valid and must be initialized by
        /// setting its value.
        /// </summary>
        public PropVariant() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="PropVariant"/> class from the
        /// specified value.
        /// </summary>
        /// <param name="value">
        /// Value to initialize the PROPVARIANT. May be <b>null</b> (creates an empty
        /// PROPVARIANT), or may be another type supported by the PROPVARIANT, including
        /// one-dimensional array of supported types.
        /// </param>
        public PropVariant(object value)
        {
            // Null gets only a tag and no payload, so Value returns null.
            if (value == null)
            {
                _varType = PropertyType.VT_NULL;
                return;
            }

            // VT_UNKNOWN and VT_DISPATCH (IUnknown and IDispatch are unsupported)
            if (Marshal.IsComObject(value))
            {
                // COM objects are not stored; the variant is left empty.
                _varType = PropertyType.VT_EMPTY;
                return;
            }

            // Unbox PropVariant objects (and allow PROPVARIANT to wrap another PROPVARIANT)
            var pv = value as PropVariant;

            if (pv != null)
            {
                // The inner value is read back and classified again below, so a string-tagged
                // inner variant yields a fresh string copy here. Reading Value throws for a tag it
                // cannot convert.
                value = pv.Value;
            }

            // Convert char array to be a string
            var charArray = value as char[];

            if (charArray != null)
            {
                // A char array becomes one string, e.g. {'a','b'} becomes "ab", and then takes the
                // String path below.
                value = new string(charArray);
            }

            // Convert char[][] into string[]
            var charArrays = value as char[][];

            if (charArrays != null)
            {
                // Each inner char array becomes one string, so the result continues as a string[]
                // into the array path.
                var strArray = new string[charArrays.GetLength(0)];

                for (var i = 0; i < charArrays.Length; i++)
                {
                    strArray[i] = new string(charArrays[i]);
                }

                value = strArray;
            }

            // Arrays are handled before enumerables and before the scalar switch, so string[] and
            // the converted char[][] become vectors.
            var valueArray = value as Array;

            if (valueArray != null)
            {
                Init(valueArray);
                return;
            }

            var ps = value as MemoryPropertyStore;

            if (ps != null)
            {
                // The setter writes both the blob payload and the VT_BLOB tag, so returning here
                // skips the tag assignment at the end.
                ValueAsPropertyStore = ps;
                return;
            }

            // Treat string as special case to prevent it from being recognised as IEnumerable
            if (value is string == false)
            {
                var ie = value as IEnumerable;

                if (ie != null)
                {
                    // Other enumerables, such as a List<int>, are copied into a typed array and
                    // stored as a vector.
                    Init(ie);
                    return;
                }
            }

            var valueType = value.GetType();
            // The type code chooses which overlaid field receives the payload; the tag itself is
            // derived after the switch.
            var typeCode = Type.GetTypeCode(valueType);

            switch (typeCode)
            {
                case TypeCode.Boolean:
                    // True is stored as -1, matching the encoding the Value getter and vector
                    // reads treat as nonzero.
                    _boolValue = (bool)value ? (short)-1 : (short)0;
                    break;

                case TypeCode.Byte:
                    _byteValue = (byte)value;
                    break;

                case TypeCode.Char:
                    charArray = new char[] { (char)value };
                    // A single char is stored as a one-character wide string in CoTaskMem;
                    // ToVarType maps Char to VT_LPWSTR, so it reads back as a string.
                    _ptrValue = Marshal.StringToCoTaskMemUni(new string(charArray));
                    break;

                case TypeCode.DateTime:
                    // Dates are converted to UTC ticks since 1601; a result of 0, which covers any
                    // date up to the start of 1601, leaves the payload untouched.
                    var fileTime = ToFileTime((DateTime)value);
                    if (fileTime == 0)
                        break;
                    var hr = InitPropVariantFromFileTime(ref fileTime, this);
                    break;

                case TypeCode.Decimal:
                    _decVal = (decimal)value;
                    break;

                case TypeCode.Double:
                    _doubleValue = (double)value;
                    break;

                case TypeCode.Int16:
                    _int16Value = (short)value;
                    break;

                case TypeCode.Int32:
                    _int32Value = (int)value;
                    break;

                case TypeCode.Int64:
                    _int64Value = (long)value;
                    break;

                case TypeCode.SByte:
                    _sbyteValue = (sbyte)value;
                    break;

                case TypeCode.Single:
                    _floatValue = (float)value;
                    break;

                case TypeCode.String:
                    // The string is copied to CoTaskMem as UTF-16 and the pointer becomes owned by
                    // this variant.
                    _ptrValue = Marshal.StringToCoTaskMemUni((string)value);
                    break;

                case TypeCode.UInt16:
                    _uint16Value = (ushort)value;
                    break;

                case TypeCode.UInt32:
                    _uint32Value = (uint)value;
                    break;

                case TypeCode.UInt64:
                    _uint64Value = (ulong)value;
                    break;
                default:

                    if (value is Guid)
                    {
                        var guid = (Guid)value;
                        _ptrValue = Marshal.AllocCoTaskMem(16); // const CLSIDID is 16 bytes
                        Marshal.Copy(guid.ToByteArray(), 0, _ptrValue, 16);
                        break;
                    }

                    // A FILETIME struct is copied inline into the value bytes with no allocation.
                    if (value is FILETIME)
                    {
                        _filetime = (FILETIME)value;
                        break;
                    }

                    // Any other type, for example TimeSpan, is rejected.
                    throw new Win32Exception("Unexpected type: " + value.GetType().FullName + ".");

                // DBNull gets no payload; ToVarType maps it to VT_NULL.
                case TypeCode.Empty:
                case TypeCode.DBNull:
                    break;
            }

            // The tag is set last from the runtime type, so for dates it becomes VT_FILETIME
            // whatever tag the native call wrote.
            _varType = ToVarType(value.GetType());
        }

        /// <summary>
        /// Converts a date to a FILETIME value; dates before the FILETIME epoch become zero.
        /// </summary>
        private static long ToFileTime(DateTime value)
        {
            // Unspecified kinds are treated as local by ToUniversalTime. Example: 1601-01-01
            // 00:00:01 UTC gives 10,000,000 ticks of 100 ns; earlier dates give negative values,
            // clamped to 0 below.
            var fileTime = ToFileTimeUtc(value.ToUniversalTime());

            if (fileTime < 0) fileTime = 0;

            return fileTime;
        }

        /// <summary>
        /// For more information see DateTime.ToFileTime()
        /// </summary>
        private static long ToFileTimeUtc(DateTime value) => ((value.Kind == DateTimeKind.Local) ? value.ToUniversalTime().Ticks : value.Ticks) - _fileTimeBaseTicks.Ticks;
		/// <summary>
		/// FILETIME epoch; its ticks are subtracted so results count 100 ns units since 1601 UTC.
		/// </summary>
		private static readonly DateTime _fileTimeBaseTicks = new DateTime(1601, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		/// <summary>
		/// Gets or sets the variant's type identifier.
		/// </summary>
		public PropertyType VarType {
            get => _varType;
            // Only the tag changes; the value bytes stay as they are, so Value then reinterprets
            // the same bytes under the new tag.
            set => _varType = value;
        }

        /// <summary>
        /// Gets the value that the PROPVARIANT structure represents. 
        /// </summary>
        /// <value>
        /// Value that the PROPVARIANT structure represents.
        /// </value>
        /// <exception cref="Win32Exception">The PROPVARIANT has a type that cannot be
        /// converted to a managed value.</exception>
        public object Value
		{
            get
            {
                // Scalar tags are read straight from the overlaid field of the matching width.
                switch (_varType)
                {
                    case PropertyType.VT_EMPTY:
                    case PropertyType.VT_NULL:
                        return null;

                    case PropertyType.VT_I1:
                        return _sbyteValue;

                    case PropertyType.VT_UI1:
                        return _byteValue;

                    case PropertyType.VT_I2:
                        return _int16Value;

                    case PropertyType.VT_UI2:
                        return _uint16Value;

                    case PropertyType.VT_I4:
                    case PropertyType.VT_INT:
                        return _int32Value;

                    case PropertyType.VT_UI4:
                    case PropertyType.VT_UINT:
                        return _uint32Value;

                    case PropertyType.VT_I8:
                        return _int64Value;

                    case PropertyType.VT_UI8:
                        return _uint64Value;

                    case PropertyType.VT_R4:
                        return _floatValue;

                    case PropertyType.VT_R8:
                        return _doubleValue;

                    case PropertyType.VT_BOOL:
                        return _int32Value != 0;

                    case PropertyType.VT_ERROR:
                        return _int64Value;

                    case PropertyType.VT_CY:
                        // Currency is a 64-bit integer scaled by 10,000, e.g. 12345 becomes
                        // 1.2345m.
                        return decimal.FromOACurrency(_int64Value);

                    case PropertyType.VT_DATE:
                        // OLE dates are days since 1899-12-30 as a double, e.g. 1.5 gives
                        // 1899-12-31 12:00.
                        return DateTime.FromOADate(_doubleValue);

                    case PropertyType.VT_FILETIME:
                        // FromFileTime converts the 1601-based ticks to local time.
                        return DateTime.FromFileTime(_int64Value);

                    case PropertyType.VT_BSTR:
                        return Marshal.PtrToStringBSTR(_ptrValue);

                    case PropertyType.VT_LPSTR:
                        return Marshal.PtrToStringAnsi(_ptrValue);

                    case PropertyType.VT_LPWSTR:
                        return Marshal.PtrToStringUni(_ptrValue);

                    case PropertyType.VT_UNKNOWN:
                    case PropertyType.VT_DISPATCH:
                        return Marshal.GetObjectForIUnknown(_ptrValue);

                    case PropertyType.VT_DECIMAL:
                        return _decVal;

                    case PropertyType.VT_BLOB:

                        var ret = new byte[_ca.Size];
                        // _int32Value shares offset 8 with _ca.Size, the first field of BlobInfo,
                        // so the copy length equals the array length.
                        Marshal.Copy(_ca.DataPointer, ret, 0, _int32Value);
                        return ret;

                    case PropertyType.VT_CLSID:

                        // The Guid is read from the 16-byte block the pointer refers to.
                        var bytes = new byte[16]; // Guid is 16 bytes
                        Marshal.Copy(_ptrValue, bytes, 0, bytes.Length);
                        return new Guid(bytes);
                }

                // This is a valid VARTYPE as long as VT_VECTOR bit is set.
                if ((_varType & PropertyType.VT_VECTOR) == PropertyType.VT_VECTOR)
                {
                    // Strips the vector flag to get the element tag, e.g. VT_I4|VT_VECTOR gives
                    // VT_I4.
                    var actualVarType = _varType & ~PropertyType.VT_VECTOR;

                    if (LookupVectorArrayType(actualVarType, out var output)) return output;
                }

                // Reached for tags neither the switch nor the vector lookup can convert.
                throw new Win32Exception("Unsupported COM type: " + _varType + ".");
            }
        }

        /// <summary>
        /// Round-trips a MemoryPropertyStore through a blob: the setter drops the first 4 bytes of
        /// Serialize output, and the getter puts back a 4-byte length of the blob before
        /// deserializing.
        /// </summary>
        public MemoryPropertyStore ValueAsPropertyStore {
            get {
                if (_varType != PropertyType.VT_BLOB) return null;
                // Blobs of 8 bytes or fewer, or non-blob tags, are not treated as stores and give
                // null.
                if (!(Value is byte[] serialized) || serialized.Length <= 8) return null;

                // Example: a 100-byte blob becomes a 104-byte buffer whose first 4 bytes hold 100
                // in machine byte order, followed by the blob.
                var newSerialized = new byte[serialized.Length + 4];
                Buffer.BlockCopy(BitConverter.GetBytes(serialized.Length), 0, newSerialized, 0, 4);
                Buffer.BlockCopy(serialized, 0, newSerialized, 4, serialized.Length);
                return MemoryPropertyStore.Deserialize(newSerialized, true);
            }
            set
            {
                // Null stores and serialized outputs shorter than 4 bytes leave the variant
                // unchanged.
                if (value == null) return;
                var rich = value.Serialize();
                if (rich.Length < 4) return;
                var newPayload = new byte[rich.Length - 4];
                Buffer.BlockCopy(rich, 4, newPayload, 0, newPayload.Length);
                SetValueAsByteArray(newPayload);
            }
        }
        private void SetValueAsByteArray(byte[] serialized)
        {
            // Builds a byte vector and then retags it as a blob; _ca then already holds the byte
            // count and pointer that the VT_BLOB read uses.
            Init(serialized, typeof(byte), PropertyType.VT_UI1);
            _varType = PropertyType.VT_BLOB;
        }

        /// <summary>
        /// Converts an array to a PROPVARIANT.
        /// </summary>
        /// <param name="valueArray">Value to convert.</param>
        private void Init(Array valueArray)
        {
            if (valueArray is bool[] boolValues)
            {
                // Booleans are widened to shorts, -1 for true and 0 for false, so the native
                // vector holds 2-byte elements.
                var shortValues = new short[boolValues.Length];

                for (var i = 0; i < boolValues.Length; i++)
                    shortValues[i] = boolValues[i] ? (short)-1 : (short)0;

                Init(shortValues, typeof(short), PropertyType.VT_BOOL);
                return;
            }

            if (valueArray is DateTime[] dateValues)
            {
                // Dates are stored as 8-byte file times, matching the single-value mapping.
                var fileTimes = new long[dateValues.Length];

                for (var i = 0; i < dateValues.Length; i++)
                    fileTimes[i] = ToFileTime(dateValues[i]);

                Init(fileTimes, typeof(long), PropertyType.VT_FILETIME);
                return;
            }

            var elementType = valueArray.GetType().GetElementType();
            // Element types ToVarType cannot map, such as object, throw NotSupportedException
            // here.
            Init(valueArray, elementType, ToVarType(elementType));
        }

        private void Init(Array valueArray, Type elementType, PropertyType varType)
        {
            // The vector tag is set before the length check, so an empty array gets the tag with
            // no storage and _ca left as it was, zero on a new instance.
            _varType = varType | PropertyType.VT_VECTOR;

            if (valueArray.Length <= 0) return;

            // Set size of element to pass to the native API.
            var elementSize = elementType == typeof(string) ? IntPtr.Size : Marshal.SizeOf(elementType);

            // Multiple by the larger of either string ptr size or the type that
            // is being handled.
            elementSize *= valueArray.Length;


            /* Allocate NON-MANAGED STORAGE */
            // The vector data must live outside the managed heap, so it is copied
            // from the managed array into a block allocated here.

            var unmanagedStorage = Marshal.AllocCoTaskMem(elementSize);

            // Size counts elements, not bytes; the readers multiply it by the element size.
            _ca.Size = valueArray.Length;
            _ca.DataPointer = unmanagedStorage;

            /* POPULATE UNMANAGED STORAGE */
            if (elementType == typeof(string))
            {
                // Special handling necessary for string array types, since
                // it is really an array of pointers.
                for (var i = 0; i < valueArray.Length; i++)
                {
                    // Get the unmanaged string pointer...
                    var ptrString = Marshal.StringToCoTaskMemUni((string)valueArray.GetValue(i));
                    // ... and write to the unmanaged memory block. writing to the
                    // unmanaged memory increments indexed pointer by the size of Ptr.
                    Marshal.WriteIntPtr(unmanagedStorage, IntPtr.Size * i, ptrString);
                } // NOTE: DO NOT Free the ptrString as that will invalidate our PropVariant.
            }
            else // All other value types are simple, so we just push those over...
            {
                // Take our managed array, and copy its values to the unmanaged storage,
                // so both share the same values (pointers).
                WithPinned(valueArray, address => RtlMoveMemory(unmanagedStorage, address, elementSize));
            }
        }

        /// <summary>
        /// Runs a native copy while the managed array is pinned, so the GC cannot move it meanwhile.
        /// </summary>
        private static void WithPinned(Array array, Action<IntPtr> copy)
        {
            // The pinned handle is freed in finally, so the array is unpinned even if the copy
            // throws.
            var handle = GCHandle.Alloc(array, GCHandleType.Pinned);
            try
            {
                copy(handle.AddrOfPinnedObject());
            }
            finally
            {
                handle.Free();
            }
        }

        /// <summary>
        /// Runs the action and then disposes x if it is disposable, even when the action throws.
        /// </summary>
        private static void DisposeIfPossible(object x, Action action)
        {
            try
            {
                action();
            }
            finally
            {
                // Clean up
                if (x is IDisposable disposable)
                    disposable.Dispose();
            }
        }

        /// <summary>
        /// Collections report their count directly; other sequences are enumerated once just to
        /// count. Init(IEnumerable) may enumerate a sequence up to three times, so the sequence
        /// must yield the same items on each pass.
        /// </summary>
        private static int Count(IEnumerable ie)
        {
            if (ie is ICollection coll) return coll.Count;

            var size = 0;

            var enumerator = ie.GetEnumerator();
            DisposeIfPossible(enumerator, () => { while (enumerator.MoveNext()) size++; });

            return size;
        }

        /// <summary>
        /// Returns the item type of the first IEnumerable&lt;&gt;, ICollection&lt;&gt; or
        /// IList&lt;&gt; interface found; for List&lt;int&gt; each of these gives int.
        /// </summary>
        private static Type GetCollectionItemType(Type type)
        {
            foreach (var interfaceType in type.GetInterfaces())
            {
                if (!interfaceType.IsGenericType) continue;
                if (interfaceType.GetGenericTypeDefinition() != typeof(IEnumerable<>) &&
                    interfaceType.GetGenericTypeDefinition() != typeof(ICollection<>) &&
                    interfaceType.GetGenericTypeDefinition() != typeof(IList<>))
                    continue;
                
                return interfaceType.GetGenericArguments()[0];
            }

            return null;
        }

        /// <summary>
        /// Falls back to the runtime type of the first element when no generic interface exists; an
        /// empty non-generic sequence gives null.
        /// </summary>
        private static Type GetCollectionItemType(IEnumerable ie)
        {
            var type = GetCollectionItemType(ie.GetType());
            if (type != null) return type;

            var enumerator = ie.GetEnumerator();
            try
            {
                if (!enumerator.MoveNext()) return null;
                var obj = enumerator.Current;
                return obj.GetType();
            }
            finally
            {
                (enumerator as IDisposable)?.Dispose();
            }
        }

        /// <summary>
        /// Example: an ArrayList holding 1 and 2 has no generic interface, so the first item gives
        /// int, an int[2] is filled and stored as VT_I4|VT_VECTOR.
        /// </summary>
        private void Init(IEnumerable ie)
        {
            var itemType = GetCollectionItemType(ie);

            if (itemType == null)
                throw new NotSupportedException("Unsupported IEnumerable type: " + ie.GetType().FullName + ".");

            var coll = Array.CreateInstance(itemType, Count(ie));

            var i = 0;
            var enumerator = ie.GetEnumerator();
            try
            {
                while (enumerator.MoveNext())
                {
                    var val = enumerator.Current;
                    coll.SetValue(val, i++);
                }
            }
            finally
            {
                (enumerator as IDisposable)?.Dispose();
            }

            Init(coll);
        }

        /// <summary>
        /// Convert PropertyType to corresponding Type. Raises Win32Exception for unsupported types.
        /// </summary>
        /// <param name="vt"><see cref="PropertyType"/> enumeration type.</param>
        private static Type ToType(PropertyType vt)
        {
            // Maps an element tag to the managed type used to size and allocate vector reads;
            // VT_ERROR uses int, and VT_VARIANT or unknown tags throw.
            switch (vt)
            {
                case PropertyType.VT_I1: return typeof(sbyte);
                case PropertyType.VT_UI1: return typeof(byte);
                case PropertyType.VT_I2: return typeof(short);
                case PropertyType.VT_UI2: return typeof(ushort);
                case PropertyType.VT_I4:
                case PropertyType.VT_ERROR:
                case PropertyType.VT_INT: return typeof(int);
                case PropertyType.VT_UI4:
                case PropertyType.VT_UINT: return typeof(uint);
                case PropertyType.VT_I8: return typeof(long);
                case PropertyType.VT_UI8: return typeof(ulong);
                case PropertyType.VT_R4: return typeof(float);
                case PropertyType.VT_R8: return typeof(double);
                case PropertyType.VT_BOOL: return typeof(bool);
                case PropertyType.VT_DATE: return typeof(DateTime);
                case PropertyType.VT_FILETIME: return typeof(FILETIME);
                case PropertyType.VT_LPSTR:
                case PropertyType.VT_LPWSTR:
                case PropertyType.VT_BSTR: return typeof(string);
                case PropertyType.VT_UNKNOWN:
                case PropertyType.VT_DISPATCH: return typeof(object);
                case PropertyType.VT_DECIMAL:
                case PropertyType.VT_CY: return typeof(decimal);
                case PropertyType.VT_BLOB: return typeof(byte[]);
                case PropertyType.VT_CLSID: return typeof(Guid);
                case PropertyType.VT_VARIANT:
                default: throw new Win32Exception("Unsupported type: " + vt + ".");
            }
        }

        /// <summary>
        /// Convert Type to corresponding PropertyType.
        /// </summary>
        /// <param name="type">Type</param>
        /// <returns>PropertyType</returns>
        private static PropertyType ToVarType(Type type)
        {
            // Null maps to VT_NULL. DateTime maps to VT_FILETIME and Char to VT_LPWSTR, matching
            // the payloads the constructor writes.
            if (type == null)
                return PropertyType.VT_NULL;

            switch (Type.GetTypeCode(type))
            {
                case TypeCode.Empty: return PropertyType.VT_EMPTY;
                case TypeCode.DBNull: return PropertyType.VT_NULL;
                case TypeCode.Boolean: return PropertyType.VT_BOOL;
                case TypeCode.Char: return PropertyType.VT_LPWSTR;
                case TypeCode.SByte: return PropertyType.VT_I1;
                case TypeCode.Byte: return PropertyType.VT_UI1;
                case TypeCode.Int16: return PropertyType.VT_I2;
                case TypeCode.UInt16: return PropertyType.VT_UI2;
                case TypeCode.Int32: return PropertyType.VT_I4;
                case TypeCode.UInt32: return PropertyType.VT_UI4;
                case TypeCode.Int64: return PropertyType.VT_I8;
                case TypeCode.UInt64: return PropertyType.VT_UI8;
                case TypeCode.Single: return PropertyType.VT_R4;
                case TypeCode.Double: return PropertyType.VT_R8;
                case TypeCode.Decimal: return PropertyType.VT_DECIMAL;
                case TypeCode.DateTime: return PropertyType.VT_FILETIME;
                case TypeCode.String: return PropertyType.VT_LPWSTR;
                case TypeCode.Object:
                default:
                    if (type == typeof(Guid)) return PropertyType.VT_CLSID;
                    if (type == typeof(FILETIME)) return PropertyType.VT_FILETIME;
                    throw new NotSupportedException("Unsupported type: " + type.FullName + ".");
            }
        }

        /// <summary>
        /// Releases resources associated with this object.
        /// </summary>
        public void Dispose()
        {
            // PropVariantClear is in ole32, which only Windows has; elsewhere the call would throw
            // from the finalizer.
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                PropVariantClear(this);
            // Suppressing finalization after clearing keeps the finalizer from calling Dispose
            // again.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases resources associated with this object.
        /// </summary>
        ~PropVariant() => Dispose();

        /// <summary>
        /// Returns false for element tags not listed, such as VT_DECIMAL or VT_BSTR, which makes
        /// Value throw.
        /// </summary>
        private bool LookupVectorArrayType(PropertyType vt, out object outArray)
        {
            outArray = null;

            switch (vt)
            {
                case PropertyType.VT_I1:
                case PropertyType.VT_I2:
                case PropertyType.VT_I4:
                case PropertyType.VT_I8:
                case PropertyType.VT_INT:
                case PropertyType.VT_FILETIME:
                case PropertyType.VT_UI1:
                case PropertyType.VT_UI2:
                case PropertyType.VT_UI4:
                case PropertyType.VT_UI8:
                case PropertyType.VT_UINT:
                case PropertyType.VT_R4:
                case PropertyType.VT_R8:
                case PropertyType.VT_ERROR:
                case PropertyType.VT_CLSID:
                {
                        // Blittable elements are copied as raw bytes into a typed array;
                        // VT_FILETIME reads back as FILETIME[], so a stored DateTime[] does not
                        // come back as DateTime[].
                        var returnType = ToType(vt);
                        var array = Array.CreateInstance(returnType, _ca.Size);
                            
                            // Example: 3 VT_I8 elements copy 3 × 8 = 24 bytes.
                            var bufferSize = _ca.Size * Marshal.SizeOf(returnType);
                            WithPinned(array, address => RtlMoveMemory(address, _ca.DataPointer, bufferSize));
                            

                            outArray = array;
                            return true;
                    }

                case PropertyType.VT_CY:
                case PropertyType.VT_DATE:
                {
                        // Currency is a scaled 8-byte integer and a date an 8-byte OLE double.
                        var rawValues = new long[_ca.Size];
                        // Both tags hold 8-byte elements, read as longs and then converted:
                        // currency by 10,000 scaling, dates by reinterpreting the bits as an OLE
                        // double.
                        Marshal.Copy(_ca.DataPointer, rawValues, 0, rawValues.Length);

                        outArray = vt == PropertyType.VT_CY
                            ? (object)rawValues.Select(c => decimal.FromOACurrency(c)).ToArray()
                            : rawValues.Select(d => DateTime.FromOADate(BitConverter.Int64BitsToDouble(d))).ToArray();

                        return true;
                }

                case PropertyType.VT_LPSTR:
                case PropertyType.VT_LPWSTR:
                {
                        var strings = new string[_ca.Size];
                        for (var i = 0; i < strings.Length; i++)
                        {
                            // Each element is a pointer to a native string, read at i × pointer
                            // size and decoded as ANSI or UTF-16 by tag.
                            var nativeString = Marshal.ReadIntPtr(_ca.DataPointer, IntPtr.Size * i);
                            
                            strings[i] = vt == PropertyType.VT_LPSTR ? Marshal.PtrToStringAnsi(nativeString) : Marshal.PtrToStringUni(nativeString);
                            
                        }

                        outArray = strings;

                        return true;
                }
                case PropertyType.VT_BOOL:
                {
                        // Booleans are 2-byte values; any nonzero short becomes true.
                        var shortValues = new short[_ca.Size];
                        var bufferSize = _ca.Size * Marshal.SizeOf(typeof(short));
                        WithPinned(shortValues, address => RtlMoveMemory(address, _ca.DataPointer, bufferSize));

                        var boolValues = new bool[shortValues.Length];

                        for (var i = 0; i < shortValues.Length; i++)
                            boolValues[i] = shortValues[i] != 0;

                        outArray = boolValues;

                        return true;

                }
                default:
                    break;
            }

            return false;
        }

        public override string ToString()
        {
            // Reading Value first means ToString throws for tags Value cannot convert.
            var value = Value;

            if (value is string text)
                return Annotations.StringResources.GetString(34002) + text + Annotations.StringResources.GetString(34002);

            // Byte arrays are excluded so blobs take the length-based format below instead of
            // listing every byte.
            if (!(value is byte[]) && value is IEnumerable items)
                return VarType + Annotations.StringResources.GetString(34005) + string.Join(Annotations.StringResources.GetString(15827), items.OfType<object>());

            if (value is byte[] bytes)
            {
                // A blob that deserializes as a store shows its trace; otherwise only the tag and
                // byte count are shown.
                var store = ValueAsPropertyStore;

                if (store != null)
                    return VarType + Annotations.StringResources.GetString(34010) + bytes.Length + Annotations.StringResources.GetString(34027) + store.Trace();

                return VarType + Annotations.StringResources.GetString(34010) + bytes.Length + Annotations.StringResources.GetString(17154);
            }

            return VarType + Annotations.StringResources.GetString(34005) + value?.ToString();
        }

        /// <summary>
        /// Field order matters: Size sits at offset 8 alongside _int32Value, with the data pointer
        /// after it.
        /// </summary>
        private struct BlobInfo
        {
            public int Size;
            public IntPtr DataPointer;
        }
    }
}
