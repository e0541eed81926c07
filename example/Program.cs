// The library's start: wraps a few values through the public entry points of ValueAccessors and
// runs each job once, printing what came back.
using System;

public static class Program
{
    public static void Main()
    {
        ValueAccessors machine = new ValueAccessors();

        ValueAccessors.Operand number = ValueAccessors.CreateAccessor(typeof(int), 40);
        // The clone is taken before the write, so it still reports 40 while number takes 7,
        // converted from the long.
        ValueAccessors.Operand copy = number.Clone();
        number.SetValue(7L);
        Console.WriteLine("hold/write/clone: " + number.GetValue() + ", clone kept " + copy.GetValue());

        ValueAccessors.Operand small = ValueAccessors.CreateAccessor(typeof(short), (short)-5);
        // The short widens to an Int32 code, and int -1 read unsigned becomes 4294967295, not
        // ulong.MaxValue.
        Console.WriteLine("convert: short -5 as long " + small.ToInt642() + ", type code " + small.GetTypeCode()
            + ", int -1 unsigned to ulong " + ValueAccessors.CreateAccessor(typeof(int), -1).ConvertTo(typeof(ulong), true));

        int[] cells = new int[3];
        ValueAccessors.Operand element = ValueAccessors.CreateReference(cells, 1);
        ValueAccessors.Operand target = ValueAccessors.CreateAccessor(typeof(long), 0L);
        // The write reaches both locations: cells becomes [0, 9, 0] and the holder gets 9.
        ValueAccessors.CreateReference(element, target).SetValue(9);
        Console.WriteLine("reference write: array [" + string.Join(", ", cells) + "], long holder " + target.GetValue());

        ValueAccessors.Operand seven = ValueAccessors.CreateAccessor(typeof(int), 7);
        ValueAccessors.Operand minusTwo = ValueAccessors.CreateAccessor(typeof(int), -2);
        ValueAccessors.Operand half = ValueAccessors.CreateAccessor(typeof(float), 0.5f);
        ValueAccessors.Operand allBits = ValueAccessors.CreateAccessor(typeof(long), -1L);
        // Unsigned, long -1 is about 1.8e19, so the float result is near -1.8e19 and the 0.5 is
        // lost.
        Console.WriteLine("subtract: 7 - -2 = " + machine.Subtract(seven, minusTwo, true, false).GetValue()
            + "; 0.5f - unsigned long -1 = " + machine.Subtract(half, allBits, false, true).GetValue());
        Console.WriteLine("multiply: 7 * 0.5f = " + machine.Multiply(seven, half, false, false).GetValue());
        // Signed division truncates to -3. Read unsigned, -2 is 4294967294, so the quotient is 0.
        Console.WriteLine("divide: 7 / -2 = " + machine.Divide(seven, minusTwo, false).GetValue()
            + "; unsigned = " + machine.Divide(seven, minusTwo, true).GetValue());
        Console.WriteLine("remainder: 7 % -2 = " + machine.Remainder(seven, minusTwo, false).GetValue());

        try
        {
            // Integer division by zero throws, while float division yields infinity.
            machine.Divide(seven, ValueAccessors.CreateAccessor(typeof(int), 0), false);
        }
        catch (DivideByZeroException error)
        {
            Console.WriteLine("error: 7 / 0 threw " + error.GetType().Name);
        }
    }
}
