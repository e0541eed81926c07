/*
 * Unit tests that pin down how ValueAccessors operands hold, convert and reference values, and how
 * its arithmetic behaves. Of<T> builds each holder from the argument's static type, so casts and
 * literal suffixes choose the holder type under test. One shared instance runs subtraction,
 * multiplication, division and remainder. Each test checks results through GetValue, the To...
 * readers or the expected exception type. Signed and unsigned cases are set side by side, and the
 * unsigned flag makes negative inputs read as their large two's-complement values.
 */
using System;
using System.Reflection;
using Xunit;

public class ValueAccessorsTests
{
    /// <summary>
    /// 5000000000 does not fit in an int, so the truncating and the range-checked conversions below
    /// behave differently.
    /// </summary>
    private enum Wide : long { Big = 5000000000L }

    /// <summary>
    /// Count must be a public field, because GetField("Count") with no binding flags finds only
    /// public members.
    /// </summary>
    public class Box
    {
        public int Count;
    }

    private static readonly ValueAccessors Machine = new ValueAccessors();

    private static ValueAccessors.Operand Of<T>(T value)
    {
        return ValueAccessors.CreateAccessor(typeof(T), value);
    }

    [Fact]
    public void HolderIsWrittenThroughConvertAndCloneKeepsOldValue()
    {
        ValueAccessors.Operand number = Of(40);
        ValueAccessors.Operand copy = number.Clone();
        number.SetValue(7L);
        Assert.Equal(7, number.GetValue());
        Assert.Equal(40, copy.GetValue());
    }

    [Fact]
    public void SetValueRulesDifferByHolder()
    {
        // Each holder applies its own rule: the double holder refuses an int, the short holder
        // range-checks, and the DateTime holder rejects a string as an argument.
        Assert.Throws<InvalidCastException>(() => Of(1.0).SetValue(1));
        Assert.Throws<OverflowException>(() => Of((short)1).SetValue(40000));
        Assert.Throws<ArgumentException>(() => Of(DateTime.MinValue).SetValue("text"));
    }

    [Fact]
    public void SmallHoldersWidenToInt()
    {
        ValueAccessors.Operand small = Of((short)-5);
        Assert.Equal(-5L, small.ToInt642());
        Assert.Equal(TypeCode.Int32, small.GetTypeCode());
        Assert.Equal((sbyte)1, Of(true).ToSByte());
        // Even a uint above int.MaxValue reports the 32-bit Int32 code, as short and bool do.
        Assert.Equal(TypeCode.Int32, Of(3000000000u).GetTypeCode());
    }

    [Fact]
    public void ConversionWithoutFormThrowsInvalidCast()
    {
        Assert.Throws<InvalidCastException>(() => Of("abc").ToInt322());
        Assert.Throws<InvalidCastException>(() => Of(new int[1]).ToDouble());
    }

    [Fact]
    public void ConvertToChecksRangeAndReadsUnsignedThroughUnwrap()
    {
        ValueAccessors.Operand native = Of(new IntPtr(-1));
        // Read as unsigned, native -1 is the largest native value, which cannot fit in a uint.
        Assert.Throws<OverflowException>(() => native.ConvertTo(typeof(uint), true));
        Assert.Equal(-1L, native.ConvertTo(typeof(long), false));
        Assert.Equal(ulong.MaxValue, Of(-1L).ConvertTo(typeof(ulong), true));
        // The int -1 is read unsigned as 32 bits only, giving 4294967295 and not ulong.MaxValue.
        Assert.Equal(4294967295UL, Of(-1).ConvertTo(typeof(ulong), true));
        Assert.Throws<OverflowException>(() => Of(-1).ConvertTo(typeof(ulong), false));
        Assert.Throws<ArgumentException>(() => Of(1L).ConvertTo(typeof(float), false));
    }

    [Fact]
    public void NativeIntReadsItsAddress()
    {
        Assert.Equal(1234L, Of(new IntPtr(1234)).ToInt642());
        // Building a UIntPtr from ulong.MaxValue assumes a 64-bit process.
        Assert.Equal(ulong.MaxValue, Of(new UIntPtr(ulong.MaxValue)).ToUIntPtr().ToUInt64());
    }

    [Fact]
    public void EnumHolderFollowsItsUnderlyingType()
    {
        ValueAccessors.Operand wide = Of(Wide.Big);
        Assert.Equal(typeof(Wide), wide.GetValueType());
        Assert.Equal(TypeCode.Int64, wide.GetTypeCode());
        // The truncating reader keeps the low 32 bits: 5000000000 - 4294967296 = 705032704.
        Assert.Equal(705032704, wide.ToInt322());
        Assert.Throws<OverflowException>(() => wide.ConvertTo(typeof(int), false));
    }

    [Fact]
    public void ReferencesWriteIntoTheirLocations()
    {
        ValueAccessors.Operand target = Of(1);
        ValueAccessors.CreateReference(target).SetValue(2);
        Assert.Equal(2, target.GetValue());

        int[] cells = new int[2];
        ValueAccessors.Operand other = Of(0L);
        // The outer reference forwards one write to both the array cell and the long holder.
        ValueAccessors.Operand pair = ValueAccessors.CreateReference(ValueAccessors.CreateReference(cells, 1), other);
        pair.SetValue(9);
        Assert.Equal(new[] { 0, 9 }, cells);
        Assert.Equal(9L, other.GetValue());
        Assert.True(pair.IsReference());

        Box box = new Box();
        ValueAccessors.CreateReference(typeof(Box).GetField("Count"), box).SetValue(4);
        Assert.Equal(4, box.Count);
    }

    [Fact]
    public void SubtractChecksOverflowOnlyWhenAsked()
    {
        // Unchecked, int.MinValue - 1 wraps to int.MaxValue.
        Assert.Equal(int.MaxValue, Machine.Subtract(Of(int.MinValue), Of(1), false, false).GetValue());
        Assert.Throws<OverflowException>(() => Machine.Subtract(Of(int.MinValue), Of(1), true, false));
        Assert.Throws<OverflowException>(() => Machine.Subtract(Of(1L), Of(2L), true, true));
        Assert.Equal(-1L, Machine.Subtract(Of(1L), Of(2L), false, true).GetValue());
        Assert.Equal(1.5f, Machine.Subtract(Of(2f), Of(0.5f), false, false).GetValue());
    }

    [Fact]
    public void FloatOperationsReadUnsignedOperandsThroughUnwrap()
    {
        Assert.Equal(1f, Machine.Subtract(Of(0f), Of(-1L), false, false).GetValue());
        float unsigned = (float)Machine.Subtract(Of(0f), Of(-1L), false, true).GetValue();
        // Read unsigned, -1L is 18446744073709551615, and float precision forces the 1e13
        // tolerance.
        Assert.Equal(-1.8446744e19f, unsigned, 1e13f);
        Assert.Equal(-4294967295.0, Machine.Subtract(Of(0.0), Of(-1), false, true).GetValue());
    }

    [Fact]
    public unsafe void PointerMinusIntGivesPointerOfSameType()
    {
        ValueAccessors.Operand pointer = ValueAccessors.CreateAccessor(typeof(int*), Pointer.Box((void*)100, typeof(int*)));
        ValueAccessors.Operand result = Machine.Subtract(pointer, Of(4), false, false);
        Assert.Equal(typeof(int*), result.GetValueType());
        // 100 - 4 gives 96, so the int operand is subtracted as bytes, not scaled by sizeof(int).
        Assert.Equal(96L, result.ToInt642());
        Assert.Equal(96L, (long)result.ToPointer2());
        pointer.SetValue(null);
        Assert.True(pointer.ToPointer2() == null);
    }

    [Fact]
    public void OperandsWithoutNumericTypeThrowInvalidOperation()
    {
        Assert.Throws<InvalidOperationException>(() => Machine.Subtract(Of("a"), Of(1), false, false));
        Assert.Throws<InvalidOperationException>(() => Machine.Multiply(Of(1), Of("a"), false, false));
        // Remainder is expected to reject float operands, even though Divide accepts them.
        Assert.Throws<InvalidOperationException>(() => Machine.Remainder(Of(1f), Of(1f), false));
    }

    [Fact]
    public void MultiplyWidensAndKeepsFloatsFloat()
    {
        Assert.Equal(-2, Machine.Multiply(Of(int.MaxValue), Of(2), false, false).GetValue());
        // 65536 * 65536 = 4294967296, one past uint.MaxValue.
        Assert.Throws<OverflowException>(() => Machine.Multiply(Of(0x10000u), Of(0x10000u), true, true));
        Assert.Equal(6L, Machine.Multiply(Of(3L), Of(2), false, false).GetValue());
        Assert.Equal(1.5f, Machine.Multiply(Of(3f), Of(0.5f), false, false).GetValue());
        Assert.Equal(1.5, Machine.Multiply(Of(3), Of(0.5), false, false).GetValue());
    }

    [Fact]
    public void DivideSignedAndUnsignedDiffer()
    {
        Assert.Equal(-1, Machine.Divide(Of(-2), Of(2), false).GetValue());
        // Unsigned, -2 is 4294967294, and half of that is 0x7FFFFFFF.
        Assert.Equal(0x7FFFFFFF, Machine.Divide(Of(-2), Of(2), true).GetValue());
        Assert.Equal(long.MaxValue, Machine.Divide(Of(-2L), Of(2L), true).GetValue());
        Assert.Throws<DivideByZeroException>(() => Machine.Divide(Of(1), Of(0), false));
        Assert.Equal(float.PositiveInfinity, Machine.Divide(Of(1f), Of(0f), false).GetValue());
    }

    [Fact]
    public void RemainderSignedAndUnsignedDiffer()
    {
        Assert.Equal(-1, Machine.Remainder(Of(-7), Of(3), false).GetValue());
        // Unsigned, -1 is 4294967295, which equals 3 * 1431655765, so the remainder is 0.
        Assert.Equal(0, Machine.Remainder(Of(-1), Of(3), true).GetValue());
        Assert.Equal(0L, Machine.Remainder(Of(-1L), Of(3L), true).GetValue());
        Assert.Throws<DivideByZeroException>(() => Machine.Remainder(Of(1L), Of(0L), false));
    }
}
