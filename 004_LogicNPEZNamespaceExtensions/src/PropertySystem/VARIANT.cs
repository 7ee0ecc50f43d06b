using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;

namespace LogicNP.EZNamespaceExtensions.PropertySystem
{
    #region VARIANT

    /// <summary>
    /// Arguments of a property value.
    /// </summary>
    /// <remarks>
    ///   Class mapped from the Windows C++ type VARIANT (Defined in OAIdl.h)
    /// </remarks>
    [DebuggerDisplay("VariantType = {vt}")]
    public struct VARIANT
    {
        /// <summary>
        /// String value based upon Windows SDK practice. VT_BSTR is always BSTR value. Must be released when VARIANT is freed.
        /// Use this with a VT_BSTR <see cref="PropertyType"/> setting.
        /// </summary>
        /// <param name="value">A string to assign the Variant value to, of <see cref="PropertyType"/>VT_BSTR type.</param>
        public void SetValue(string value)
        {
            // The BSTR lands in data1; the existing summary already makes releasing it a duty of
            // whoever frees the VARIANT.
            this.vt = PropertyType.VT_BSTR;
            this.data1 = Win32.SysAllocString(value);
        }
        #region Integer types

        /// <summary>
        /// Writes all 8 bytes at the start of the data area. In a 32-bit process data1 is only 4
        /// bytes wide, so the write also fills data2; the two fields must stay adjacent and in this
        /// order.
        /// </summary>
        private unsafe void SetLong(ulong value)
        {
            // fixed is required because this struct may live on the heap, for example boxed or in
            // an array, where the collector could move it.
            fixed (void* pdata1 = &this.data1)
            {
                *(ulong*)pdata1 = value;
            }
        }
        #endregion

        #region Floating point types

        private unsafe void SetDouble(Double value)
        {
            fixed (void* pdata1 = &this.data1)
            {
                *(Double*)pdata1 = value;
            }
        }

        private unsafe void SetFloat(Single value)
        {
            // Writes only the first 4 bytes, the size a VT_R4 value occupies.
            fixed (void* pdata1 = &this.data1)
            {
                *(Single*)pdata1 = value;
            }
        } 
        #endregion

        /// <summary>
        /// 64-bit unsigned integer value. Use this with a VT_UI8<see cref="PropertyType"/>
        /// </summary>
        /// <param name="value">A 64-bit unsigned int to assign the Variant value to, of VT_UI8 type.</param>
        public void SetValue(UInt64 value)
        {
            this.vt = PropertyType.VT_UI8;
            SetLong(value);
        }

        /// <summary>
        /// Signed 64-bit integer value, stored with the VT_UI8 type.
        /// </summary>
        /// <param name="value"></param>
        public void SetValue(Int64 value)
        {
            this.vt = PropertyType.VT_UI8;
            SetLong((UInt64)value);
        }

        /// <summary>
        /// Automatically sets .vt to VT_DATE and stores the DateTime value as a variant time, in UTC.
        /// </summary>
        /// <param name="value">A DateTime value to assign the Variant value to, of VT_DATE type.</param>
        public void SetValue(DateTime value)
        {
            SetValue(value, false);
        }

        /// <summary>
        /// Automatically sets .vt to VT_DATE and stores the DateTime value as a variant time.
        /// </summary>
        /// <param name="value">A DateTime value to assign the Variant type to, of VT_DATE type.</param>
        /// <param name="convertToLocal">Whether to convert value from UTC to local time.</param>
        public void SetValue(DateTime value, bool convertToLocal)
        {
            this.vt = PropertyType.VT_DATE;

            SYSTEMTIME st;
            // ToFileTime converts a local or unspecified DateTime to UTC, so with convertToLocal
            // false the stored time is UTC.
            long fileTime = value.ToFileTime();
            FILETIME ft = FILETIME.FromTicks(fileTime);
            if (convertToLocal)
            {
                FILETIME local = new FILETIME();
                Win32.FileTimeToLocalFileTime(ref ft, out local);
                ft = local;
            }
            Win32.FileTimeToSystemTime(ref ft, out st);
            // fileTime is reused to receive the variant time, a double; its 8 bytes keep the
            // double's bit pattern, which the cast and SetLong copy unchanged.
            Win32.SystemTimeToVariantTime(ref st, out fileTime);

            SetLong((UInt64)fileTime);
        }

        /// <summary>
        /// Automatically sets this.vt to PropertyType.VT_BOOL and sets this.data1 to minus one for true and zero for false.
        /// </summary>
        /// <param name="value"></param>
        public void SetValue(Boolean value)
        {
            this.vt = PropertyType.VT_BOOL;
            // VARIANT_TRUE is -1 with all bits set; a 1 would not match code that compares against
            // VARIANT_TRUE.
            this.data1 = value ? (IntPtr)(-1) : (IntPtr)0;
        }

        // 32-bit integers

        /// <summary>
        /// Sets the value to VT_I4
        /// </summary>
        /// <param name="value"></param>
        public void SetValue(Int32 value)
        {
            this.vt = PropertyType.VT_I4;
            // On 64-bit the cast sign-extends; the little-endian low 4 bytes still hold the value,
            // which is all a VT_I4 reader uses.
            this.data1 = (IntPtr)value;
        }

        /// <summary>
        /// Sets the value to VT_UI4
        /// </summary>
        /// <param name="value"></param>
        public void SetValue(UInt32 value)
        {
            this.vt = PropertyType.VT_UI4;
            this.data1 = (IntPtr)value;
        }

        // 64-bit floating point

        /// <summary>
        /// Sets the value as VT_R8
        /// </summary>
        /// <param name="value"></param>
        public void SetValue(Double value)
        {
            this.vt = PropertyType.VT_R8;
            SetDouble(value);
        }

        // special 16- and 8-bit unsigned integers

        /// <summary>
        /// Sets the value as VT_UI1
        /// </summary>
        /// <param name="value"></param>
        public void SetValue(Byte value)
        {
            this.vt = PropertyType.VT_UI1;
            this.data1 = (IntPtr)value;
        }

        /// <summary>
        /// Sets the value as VT_I1
        /// </summary>
        /// <param name="value"></param>
        public void SetValue(SByte value)
        {
            this.vt = PropertyType.VT_I1;
            this.data1 = (IntPtr)value;
        }

        /// <summary>
        /// Sets the value as VT_I2
        /// </summary>
        /// <param name="value"></param>
        public void SetValue(Int16 value)
        {
            this.vt = PropertyType.VT_I2;
            this.data1 = (IntPtr)value;
        }

        /// <summary>
        /// Sets the value as VT_UI2
        /// </summary>
        /// <param name="value"></param>
        public void SetValue(UInt16 value)
        {
            this.vt = PropertyType.VT_UI2;
            this.data1 = (IntPtr)value;
        }

        // 32-bit floating point

        /// <summary>
        /// Sets the value as VT_R4
        /// </summary>
        /// <param name="value"></param>
        public void SetValue(Single value)
        {
            this.vt = PropertyType.VT_R4;
            SetFloat(value);
        }

        /// <summary>
        /// <see cref="PropertyType"/>
        /// </summary>
        [MarshalAs(UnmanagedType.I2)]
        public PropertyType vt;
        /// <summary>
        /// The three reserved shorts pad the header to 8 bytes so data1 starts at offset 8,
        /// matching the native VARIANT layout.
        /// </summary>
        [MarshalAs(UnmanagedType.I2)]
        internal short reserved1;
        [MarshalAs(UnmanagedType.I2)]
        internal short reserved2;
        [MarshalAs(UnmanagedType.I2)]
        internal short reserved3;
        internal IntPtr data1;
        /// <summary>
        /// data2 brings the size to 16 bytes in 32-bit and 24 bytes in 64-bit processes, the native
        /// VARIANT sizes.
        /// </summary>
        internal IntPtr data2;
    } 
    #endregion
}
