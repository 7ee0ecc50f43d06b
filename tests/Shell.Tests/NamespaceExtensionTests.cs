using System;
using System.Runtime.InteropServices;
using LogicNP.EZNamespaceExtensions.PropertySystem;
using Xunit;

namespace Shell.Tests
{
    public class NamespaceExtensionTests
    {
        /// <summary>Column values handed to Explorer: a date as a variant time, a text as a BSTR.</summary>
        [Fact]
        public void ColumnValuesAreStoredAsVariants()
        {
            var value = new VARIANT();
            var time = new DateTime(2020, 1, 2, 3, 4, 5, DateTimeKind.Utc);
            value.SetValue(time, false);
            Assert.Equal(PropertyType.VT_DATE, value.vt);
            Assert.Equal(time.ToOADate(), BitConverter.Int64BitsToDouble(value.data1.ToInt64()));

            value.SetValue("report.docx");
            Assert.Equal(PropertyType.VT_BSTR, value.vt);
            Assert.Equal("report.docx", Marshal.PtrToStringBSTR(value.data1));
            Marshal.FreeBSTR(value.data1);
        }
    }
}
