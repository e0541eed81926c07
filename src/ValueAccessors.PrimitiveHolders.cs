/*
 * Holds one interpreter value per object and converts it on demand. Holders for int, long, float,
 * double and string derive from BaseAccessor, while those for short, ushort, bool, char, byte and
 * sbyte derive from Operand. The 16-bit, bool, char and byte holders turn themselves into an
 * Int32Accessor through AsReference, so a small value is widened to int before it serves as a
 * BaseAccessor. Clone builds a fresh holder of the same class from the current value, so a later
 * SetValue on one copy leaves the other alone. SetValue goes through Convert or an unbox, while
 * the To* methods are plain casts that truncate or keep low bits instead of throwing when outside
 * a checked context.
 */
using System;

public partial class ValueAccessors
{
    private sealed partial class Int32Accessor : ValueAccessors.BaseAccessor
    {

        /// <summary>
        /// Backing store read and replaced by every member below. It changes only through SetValue.
        /// </summary>
        private int intValue;

        public Int32Accessor(int value)
        {
            intValue = value;
        }

        public override Type GetValueType()
        {
            return typeof(int);
        }

        public override TypeCode GetTypeCode()
        {
            return TypeCode.Int32;
        }

        /// <summary>
        /// Keeps the 32-bit pattern and reads it as unsigned, so -1 becomes 4294967295.
        /// </summary>
        public override ValueAccessors.Operand Unwrap()
        {
            return new ValueAccessors.UInt32Accessor((uint)intValue);
        }

        public override ValueAccessors.Operand Clone()
        {
            return new ValueAccessors.Int32Accessor(intValue);
        }

        public override object GetValue()
        {
            return intValue;
        }

        public override void SetValue(object value)
        {
            // Convert rounds fractions to even and throws OverflowException beyond the int range.
            intValue = Convert.ToInt32(value);
        }

        public override bool ToBoolean()
        {
            return intValue != 0;
        }

        public override char ToChar()
        {
            return (char)intValue;
        }

        public override byte ToByte()
        {
            return (byte)intValue;
        }

        public override sbyte ToSByte()
        {
            return (sbyte)intValue;
        }

        public override short ToInt16()
        {
            return (short)intValue;
        }

        public override int ToInt322()
        {
            return intValue;
        }

        public override long ToInt642()
        {
            return intValue;
        }

        public override ushort ToUInt16()
        {
            return (ushort)intValue;
        }

        public override uint ToUInt32()
        {
            return (uint)intValue;
        }

        public override ulong ToUInt64()
        {
            return (ulong)intValue;
        }

        public override float ToSingle()
        {
            return intValue;
        }

        public override double ToDouble()
        {
            return intValue;
        }

        public override IntPtr ToIntPtr()
        {
            return new IntPtr(intValue);
        }

        public override UIntPtr ToUIntPtr()
        {
            // The bits are read as a uint, so -1 becomes 4294967295.
            return new UIntPtr((uint)intValue);
        }
        /// <summary>
        /// With unsigned set, the stored int is first read as a uint, so -1 stands for 4294967295.
        /// A checked expression also covers its inner (uint) cast, so in the checked branches any
        /// negative value throws OverflowException when unsigned is set. Target types not listed,
        /// such as Single, Boolean or Char, fall through to ArgumentException.
        /// </summary>
        public override object ConvertTo(Type type, bool unsigned)
        {
            if (type == typeof(IntPtr))
            {
                // On a 32-bit process IntPtr takes an int, so the unsigned path must fit in int: 5
                // stays 5, and -1 throws inside the checked cast.
                if (IntPtr.Size == 4)
                {
                    return new IntPtr(unsigned ? checked((int)(uint)intValue) : intValue);
                }
                // On 64-bit, widening to long cannot overflow. With unsigned, -1 becomes
                // 4294967295 rather than -1.
                return new IntPtr(unsigned ? (long)(uint)intValue : (long)intValue);
            }
            if (type == typeof(UIntPtr))
            {
                // The signed path throws for negative values, while the unsigned path reinterprets
                // the bits, giving 4294967295 for -1.
                return new UIntPtr(unsigned ? (uint)intValue : checked((uint)intValue));
            }
            switch (Type.GetTypeCode(type))
            {
                case TypeCode.SByte:
                    // Either way the result must fit in -128..127. With intValue 200, both paths
                    // throw, and with -5 only the unsigned path throws.
                    return unsigned ? checked((sbyte)(uint)intValue) : checked((sbyte)intValue);
                case TypeCode.Byte:
                    // With intValue 200, both paths return 200. With -1, both paths throw.
                    return unsigned ? checked((byte)(uint)intValue) : checked((byte)intValue);
                case TypeCode.Int16:
                    return unsigned ? checked((short)(uint)intValue) : checked((short)intValue);
                case TypeCode.UInt16:
                    return unsigned ? checked((ushort)(uint)intValue) : checked((ushort)intValue);
                case TypeCode.Int32:
                    // Unsigned only succeeds for non-negative values, which come back unchanged.
                    return unsigned ? checked((int)(uint)intValue) : intValue;
                case TypeCode.UInt32:
                    // With unsigned, -1 gives 4294967295. Without unsigned, the same value throws.
                    return unsigned ? (uint)intValue : checked((uint)intValue);
                case TypeCode.Int64:
                    // Widening never throws. With unsigned, -1 becomes 4294967295, and without it,
                    // -1 stays -1.
                    return unsigned ? (long)(uint)intValue : (long)intValue;
                case TypeCode.UInt64:
                    // The same rule as the UInt32 case, boxed as ulong.
                    return unsigned ? (ulong)(uint)intValue : checked((ulong)intValue);
                case TypeCode.Double:
                    // With unsigned, -1 becomes 4294967295.0.
                    return unsigned ? (double)(uint)intValue : (double)intValue;
            }
            throw new ArgumentException();
        }
    }

    private sealed class Int64Accessor : ValueAccessors.BaseAccessor
    {

        /// <summary>
        /// Backing store read and replaced by every member below. It changes only through SetValue.
        /// </summary>
        private long longValue;

        public Int64Accessor(long value)
        {
            longValue = value;
        }

        public override Type GetValueType()
        {
            return typeof(long);
        }

        public override TypeCode GetTypeCode()
        {
            return TypeCode.Int64;
        }

        /// <summary>
        /// Keeps the 64-bit pattern and reads it as unsigned, so -1 becomes 18446744073709551615.
        /// </summary>
        public override ValueAccessors.Operand Unwrap()
        {
            return new ValueAccessors.UInt64Accessor((ulong)longValue);
        }

        public override ValueAccessors.Operand Clone()
        {
            return new ValueAccessors.Int64Accessor(longValue);
        }

        public override object GetValue()
        {
            return longValue;
        }

        public override void SetValue(object value)
        {
            // Convert rounds fractions to even rather than truncating, so 2.5 gives 2 and 3.5
            // gives 4. A value beyond the long range throws OverflowException, and null gives 0.
            longValue = Convert.ToInt64(value);
        }

        public override bool ToBoolean()
        {
            // Any non-zero value, negative included, is true.
            return longValue != 0;
        }

        public override char ToChar()
        {
            return (char)longValue;
        }

        public override byte ToByte()
        {
            // Keeps the low 8 bits, so 300 gives 44.
            return (byte)longValue;
        }

        public override sbyte ToSByte()
        {
            return (sbyte)longValue;
        }

        public override short ToInt16()
        {
            return (short)longValue;
        }

        public override int ToInt322()
        {
            // Keeps the low 32 bits, so 4294967301 gives 5.
            return (int)longValue;
        }

        public override long ToInt642()
        {
            return longValue;
        }

        public override ushort ToUInt16()
        {
            return (ushort)longValue;
        }

        public override uint ToUInt32()
        {
            return (uint)longValue;
        }

        public override ulong ToUInt64()
        {
            return (ulong)longValue;
        }

        public override float ToSingle()
        {
            return longValue;
        }

        public override double ToDouble()
        {
            return longValue;
        }

        public override IntPtr ToIntPtr()
        {
            // A 32-bit IntPtr only takes int, so the value is cut to its low 32 bits first.
            // 4294967301 becomes 5, while 4294967295 becomes -1 through sign extension.
            if (IntPtr.Size == 4)
            {
                return new IntPtr((int)longValue);
            }
            return new IntPtr(longValue);
        }

        public override UIntPtr ToUIntPtr()
        {
            // On 32-bit, only the low 32 bits are kept and zero-extended, so -1 becomes
            // 4294967295.
            if (UIntPtr.Size == 4)
            {
                return new UIntPtr((uint)longValue);
            }
            return new UIntPtr((ulong)longValue);
        }
    }

    private sealed class Float32Value : ValueAccessors.BaseAccessor
    {

        /// <summary>
        /// Backing store for every member of this holder, replaced only by SetValue.
        /// </summary>
        private float singleValue;

        public Float32Value(float value)
        {
            singleValue = value;
        }

        public override Type GetValueType()
        {
            return typeof(float);
        }

        public override TypeCode GetTypeCode()
        {
            return TypeCode.Single;
        }

        public override ValueAccessors.Operand Clone()
        {
            return new ValueAccessors.Float32Value(singleValue);
        }

        public override object GetValue()
        {
            return singleValue;
        }

        public override void SetValue(object value)
        {
            // Accepts any IConvertible, so a boxed int 3 becomes 3.0f. Null gives 0.
            singleValue = Convert.ToSingle(value);
        }

        public override bool ToBoolean()
        {
            // True for any non-zero value. Both 0.0f and -0.0f give false.
            return Convert.ToBoolean(singleValue);
        }

        public override sbyte ToSByte()
        {
            return (sbyte)singleValue;
        }

        public override short ToInt16()
        {
            return (short)singleValue;
        }

        public override int ToInt322()
        {
            // The cast drops the fraction toward zero: 3.9f gives 3 and -3.9f gives -3.
            return (int)singleValue;
        }

        public override long ToInt642()
        {
            return (long)singleValue;
        }

        public override char ToChar()
        {
            // Passes through ushort so the fraction is dropped first: 65.7f gives 65, which is
            // 'A'.
            return (char)(ushort)singleValue;
        }

        public override byte ToByte()
        {
            return (byte)singleValue;
        }

        public override ushort ToUInt16()
        {
            return (ushort)singleValue;
        }

        public override uint ToUInt32()
        {
            return (uint)singleValue;
        }

        public override ulong ToUInt64()
        {
            return (ulong)singleValue;
        }

        public override float ToSingle()
        {
            return singleValue;
        }

        public override double ToDouble()
        {
            return singleValue;
        }

        public override IntPtr ToIntPtr()
        {
            if (IntPtr.Size == 4)
            {
                // Narrowing to int first keeps the value within what a 32-bit IntPtr accepts.
                return new IntPtr((int)singleValue);
            }
            return new IntPtr((long)singleValue);
        }

        public override UIntPtr ToUIntPtr()
        {
            if (IntPtr.Size == 4)
            {
                // Narrowing to uint first keeps the value within what a 32-bit UIntPtr accepts.
                return new UIntPtr((uint)singleValue);
            }
            return new UIntPtr((ulong)singleValue);
        }
    }

    private sealed partial class DoubleCell : ValueAccessors.BaseAccessor
    {

        /// <summary>
        /// Backing store for this holder, replaced only by SetValue.
        /// </summary>
        private double doubleValue;

        public DoubleCell(double value)
        {
            doubleValue = value;
        }

        public override Type GetValueType()
        {
            return typeof(double);
        }

        public override TypeCode GetTypeCode()
        {
            return TypeCode.Double;
        }

        public override ValueAccessors.Operand Clone()
        {
            return new ValueAccessors.DoubleCell(doubleValue);
        }

        public override object GetValue()
        {
            return doubleValue;
        }

        public override void SetValue(object value)
        {
            // Unboxes directly instead of using Convert, so the argument must be a boxed double. A
            // boxed int or float throws InvalidCastException, and null throws
            // NullReferenceException.
            doubleValue = (double)value;
        }

        public override bool ToBoolean()
        {
            // True for any non-zero value. Both 0.0 and -0.0 give false.
            return Convert.ToBoolean(doubleValue);
        }

        public override sbyte ToSByte()
        {
            return (sbyte)doubleValue;
        }

        public override short ToInt16()
        {
            return (short)doubleValue;
        }

        public override int ToInt322()
        {
            return (int)doubleValue;
        }

        public override long ToInt642()
        {
            return (long)doubleValue;
        }

        public override char ToChar()
        {
            // Truncates through ushort before becoming a char: 66.9 gives 66, which is 'B'.
            return (char)(ushort)doubleValue;
        }

        public override byte ToByte()
        {
            return (byte)doubleValue;
        }

        public override ushort ToUInt16()
        {
            return (ushort)doubleValue;
        }

        public override uint ToUInt32()
        {
            return (uint)doubleValue;
        }

        public override ulong ToUInt64()
        {
            return (ulong)doubleValue;
        }

        public override float ToSingle()
        {
            return (float)doubleValue;
        }

        public override double ToDouble()
        {
            return doubleValue;
        }

        public override IntPtr ToIntPtr()
        {
            if (IntPtr.Size == 4)
            {
                // The value is narrowed to int first so that it fits a 32-bit IntPtr.
                return new IntPtr((int)doubleValue);
            }
            return new IntPtr((long)doubleValue);
        }

        public override UIntPtr ToUIntPtr()
        {
            if (IntPtr.Size == 4)
            {
                return new UIntPtr((uint)doubleValue);
            }
            return new UIntPtr((ulong)doubleValue);
        }
    }

    private sealed class StringCell : ValueAccessors.BaseAccessor
    {

        /// <summary>
        /// May be null. Null is the only value for which ToBoolean is false.
        /// </summary>
        private string stringValue;

        public StringCell(string value)
        {
            stringValue = value;
        }

        public override Type GetValueType()
        {
            return typeof(string);
        }

        public override TypeCode GetTypeCode()
        {
            return TypeCode.Object;
        }

        public override ValueAccessors.Operand Clone()
        {
            return new ValueAccessors.StringCell(stringValue);
        }

        public override object GetValue()
        {
            return stringValue;
        }

        public override void SetValue(object value)
        {
            // Null is kept as null. Other values are formatted through Convert.ToString, so a
            // boxed 42 becomes "42".
            stringValue = value == null ? null : Convert.ToString(value);
        }

        public override bool ToBoolean()
        {
            // Any non-null string is true, the empty string included.
            return (stringValue != null);
        }

        public override string ToString()
        {
            // Returns the held string as is, which can be null.
            return stringValue;
        }
    }

    private sealed class Int16Cell : ValueAccessors.Operand
    {

        /// <summary>
        /// Backing store for this holder, replaced only by SetValue.
        /// </summary>
        private short int16Value;

        public Int16Cell(short value)
        {
            int16Value = value;
        }

        public override ValueAccessors.Operand Clone()
        {
            return new ValueAccessors.Int16Cell(int16Value);
        }

        public override object GetValue()
        {
            return int16Value;
        }

        public override void SetValue(object value)
        {
            // Convert range-checks the input, so 40000 throws OverflowException, while the casts
            // below wrap instead.
            int16Value = Convert.ToInt16(value);
        }

        public override ValueAccessors.BaseAccessor AsReference()
        {
            // Widens through ToInt322, which sign-extends, so -5 becomes an Int32Accessor holding
            // -5.
            return new ValueAccessors.Int32Accessor(ToInt322());
        }

        public override sbyte ToSByte()
        {
            return (sbyte)int16Value;
        }

        public override byte ToByte()
        {
            return (byte)int16Value;
        }

        public override short ToInt16()
        {
            return int16Value;
        }

        public override ushort ToUInt16()
        {
            // Reinterprets the bits: -1 gives 65535.
            return (ushort)int16Value;
        }

        public override int ToInt322()
        {
            return int16Value;
        }

        public override uint ToUInt32()
        {
            // Sign-extends before reinterpreting: -1 gives 4294967295.
            return (uint)int16Value;
        }
    }

    private sealed class UInt16Cell : ValueAccessors.Operand
    {

        /// <summary>
        /// Backing store for this holder, replaced only by SetValue.
        /// </summary>
        private ushort uint16Value;

        public UInt16Cell(ushort value)
        {
            uint16Value = value;
        }

        public override Type GetValueType()
        {
            return typeof(ushort);
        }

        public override ValueAccessors.Operand Clone()
        {
            return new ValueAccessors.UInt16Cell(uint16Value);
        }

        public override object GetValue()
        {
            return uint16Value;
        }

        public override void SetValue(object value)
        {
            // Convert throws OverflowException for negative input or input above 65535.
            uint16Value = Convert.ToUInt16(value);
        }

        public override ValueAccessors.BaseAccessor AsReference()
        {
            // Widens by zero extension, so 65535 becomes an Int32Accessor holding 65535, not -1.
            return new ValueAccessors.Int32Accessor(ToInt322());
        }

        public override sbyte ToSByte()
        {
            // Keeps the low 8 bits and reads them as signed: 200 gives -56.
            return (sbyte)uint16Value;
        }

        public override byte ToByte()
        {
            return (byte)uint16Value;
        }

        public override short ToInt16()
        {
            // Reinterprets the bits: 65535 gives -1.
            return (short)uint16Value;
        }

        public override ushort ToUInt16()
        {
            return uint16Value;
        }

        public override int ToInt322()
        {
            return uint16Value;
        }

        public override uint ToUInt32()
        {
            return uint16Value;
        }
    }

    private sealed partial class BooleanCell : ValueAccessors.Operand
    {

        /// <summary>
        /// Backing store for this holder, replaced only by SetValue.
        /// </summary>
        private bool booleanValue;

        public BooleanCell(bool value)
        {
            booleanValue = value;
        }

        public override Type GetValueType()
        {
            return typeof(bool);
        }

        public override ValueAccessors.Operand Clone()
        {
            return new ValueAccessors.BooleanCell(booleanValue);
        }

        public override object GetValue()
        {
            return booleanValue;
        }

        public override void SetValue(object value)
        {
            // Numbers give true when non-zero. Strings must read "True" or "False", ignoring case,
            // and null gives false.
            booleanValue = Convert.ToBoolean(value);
        }

        /// <summary>
        /// The integer form is 1 for true and 0 for false, so the Int32Accessor produced holds one
        /// of those two values.
        /// </summary>
        public override ValueAccessors.BaseAccessor AsReference()
        {
            return new ValueAccessors.Int32Accessor(ToInt322());
        }

        public override int ToInt322()
        {
            return booleanValue ? 1 : 0;
        }
    }

    private sealed partial class CharCell : ValueAccessors.Operand
    {

        /// <summary>
        /// Backing store for this holder. Its UTF-16 code unit is used as its numeric value.
        /// </summary>
        private char charValue;

        public CharCell(char value)
        {
            charValue = value;
        }

        public override Type GetValueType()
        {
            return typeof(char);
        }

        public override ValueAccessors.Operand Clone()
        {
            return new ValueAccessors.CharCell(charValue);
        }

        public override object GetValue()
        {
            return charValue;
        }

        public override void SetValue(object value)
        {
            // An int outside 0..65535 throws OverflowException. A boxed 65 becomes 'A'.
            charValue = Convert.ToChar(value);
        }

        public override ValueAccessors.BaseAccessor AsReference()
        {
            // Widens through the code unit, so 'A' becomes an Int32Accessor holding 65.
            return new ValueAccessors.Int32Accessor(ToInt322());
        }

        public override sbyte ToSByte()
        {
            // Keeps the low 8 bits and reads them as signed: code unit 233 gives -23.
            return (sbyte)charValue;
        }

        public override byte ToByte()
        {
            return (byte)charValue;
        }

        public override short ToInt16()
        {
            return (short)charValue;
        }

        public override ushort ToUInt16()
        {
            return charValue;
        }

        public override int ToInt322()
        {
            return charValue;
        }

        public override uint ToUInt32()
        {
            return charValue;
        }
    }

    private sealed partial class ByteCell : ValueAccessors.Operand
    {

        /// <summary>
        /// Backing store for this holder, replaced only by SetValue.
        /// </summary>
        private byte byteValue;

        public ByteCell(byte value)
        {
            byteValue = value;
        }

        public override Type GetValueType()
        {
            return typeof(byte);
        }

        public override ValueAccessors.Operand Clone()
        {
            return new ValueAccessors.ByteCell(byteValue);
        }

        public override object GetValue()
        {
            return byteValue;
        }

        public override void SetValue(object value)
        {
            // Convert rejects anything outside 0..255 with OverflowException, so 300 throws.
            byteValue = Convert.ToByte(value);
        }

        public override ValueAccessors.BaseAccessor AsReference()
        {
            // Widens by zero extension, so 200 becomes an Int32Accessor holding 200.
            return new ValueAccessors.Int32Accessor(ToInt322());
        }

        public override sbyte ToSByte()
        {
            // Reinterprets the bits: 200 gives -56.
            return (sbyte)byteValue;
        }

        public override byte ToByte()
        {
            return byteValue;
        }

        public override short ToInt16()
        {
            return byteValue;
        }

        public override ushort ToUInt16()
        {
            return byteValue;
        }

        public override int ToInt322()
        {
            return byteValue;
        }

        public override uint ToUInt32()
        {
            return byteValue;
        }
    }

    private sealed partial class SByteAccessor : ValueAccessors.Operand
    {

        /// <summary>
        /// Backing store for this holder, set by the constructor.
        /// </summary>
        private sbyte sByteValue;

        public SByteAccessor(sbyte value)
        {
            sByteValue = value;
        }

        public override ValueAccessors.Operand Clone()
        {
            // Builds a separate holder from the current value, so changing one copy does not
            // change the other.
            return new ValueAccessors.SByteAccessor(sByteValue);
        }
    }
}
