/*
 * Implements the subtract, multiply, divide and remainder operations on typed stack operands.
 * Subtract, Multiply and Divide get one TypeCode from both operands through GetBinaryNumericType,
 * and Remainder uses only the left operand's code. Each method then converts both operands to a
 * machine number, applies the operator and wraps the result in a new accessor. isUnsigned picks
 * unsigned or signed arithmetic, and checkOverflow picks C# checked arithmetic. Any type code a
 * method does not handle throws InvalidOperationException.
 */
using System;
using System.Reflection;

public partial class ValueAccessors
{
  /// <summary>
  /// Subtracts right from left. The UInt32 and UInt64 cases give a pointer result rather than a
  /// plain number.
  /// </summary>
  public unsafe Operand Subtract(Operand left, Operand right, bool checkOverflow, bool isUnsigned)
  {
    TypeCode typeCode = GetBinaryNumericType(left, right);
    switch (typeCode)
    {
      case TypeCode.Int32:
        {
          int result;
          if (isUnsigned)
          {
            // Unsigned subtraction wraps, so 1 - 2 gives 0xFFFFFFFF, which the cast below stores
            // as int -1. In the checked branch the same inputs throw OverflowException.
            uint a = left.ToUInt32();
            uint b = right.ToUInt32();
            uint difference;
            if (!checkOverflow)
              difference = a - b;
            else
              difference = checked (a - b);
            result = (int) difference;
          }
          else
          {
            // In the checked branch, signed overflow such as int.MinValue - 1 throws
            // OverflowException instead of wrapping.
            int a = left.ToInt322();
            int b = right.ToInt322();
            if (!checkOverflow)
              result = a - b;
            else
              result = checked (a - b);
          }
          return new Int32Accessor(result);
        }
      // This case subtracts pointer values. The 32-bit difference is computed exactly as in the
      // Int32 case and then turned into an address.
      case TypeCode.UInt32:
        {
          int difference;
          if (isUnsigned)
          {
            uint a = left.ToUInt32();
            uint b = right.ToUInt32();
            uint value;
            if (!checkOverflow)
              value = a - b;
            else
              value = checked (a - b);
            difference = (int) value;
          }
          else
          {
            int a = left.ToInt322();
            int b = right.ToInt322();
            if (!checkOverflow)
              difference = a - b;
            else
              difference = checked (a - b);
          }
          IndirectAccessor pointerOperand;
          // The operand whose own type code differs from the combined code is taken as the
          // non-pointer side, and the other operand is cast to IndirectAccessor. That cast throws
          // InvalidCastException if the chosen operand is some other accessor.
          if (left.GetTypeCode() != typeCode)
            pointerOperand = (IndirectAccessor) right;
          else
            pointerOperand = (IndirectAccessor) left;
          // The int difference becomes a raw address. Pointer.Box wraps it with the pointer
          // operand's type, so the result has the same pointer type as its input.
          IntPtr address = new IntPtr(difference);
          void* pointer = address.ToPointer();
          return new IndirectAccessor(Pointer.Box(pointer, pointerOperand.GetValueType()), pointerOperand.GetValueType());
        }
      case TypeCode.Int64:
        {
          long result;
          if (isUnsigned)
          {
            ulong a = left.ToUInt64();
            ulong b = right.ToUInt64();
            ulong difference;
            if (!checkOverflow)
              difference = a - b;
            else
              difference = checked (a - b);
            result = (long) difference;
          }
          else
          {
            long a = left.ToInt642();
            long b = right.ToInt642();
            if (!checkOverflow)
              result = a - b;
            else
              result = checked (a - b);
          }
          return new Int64Accessor(result);
        }
      // This is the 64-bit form of the pointer case above.
      case TypeCode.UInt64:
        {
          long difference;
          if (isUnsigned)
          {
            ulong a = left.ToUInt64();
            ulong b = right.ToUInt64();
            ulong value;
            if (!checkOverflow)
              value = a - b;
            else
              value = checked (a - b);
            difference = (long) value;
          }
          else
          {
            long a = left.ToInt642();
            long b = right.ToInt642();
            if (!checkOverflow)
              difference = a - b;
            else
              difference = checked (a - b);
          }
          IndirectAccessor pointerOperand;
          if (left.GetTypeCode() != typeCode)
            pointerOperand = (IndirectAccessor) right;
          else
            pointerOperand = (IndirectAccessor) left;
          // On a 32-bit process, IntPtr(long) throws OverflowException when the difference does
          // not fit in 32 bits.
          IntPtr address = new IntPtr(difference);
          void* pointer = address.ToPointer();
          return new IndirectAccessor(Pointer.Box(pointer, pointerOperand.GetValueType()), pointerOperand.GetValueType());
        }
      case TypeCode.Single:
        {
          // For floats, isUnsigned does not choose the arithmetic. It only decides whether each
          // operand goes through Unwrap before conversion, and checkOverflow is ignored.
          Operand leftValue = !isUnsigned ? left : left.Unwrap();
          float a = leftValue.ToSingle();
          Operand rightValue = !isUnsigned ? right : right.Unwrap();
          float b = rightValue.ToSingle();
          return new Float32Value(a - b);
        }
      case TypeCode.Double:
        {
          Operand leftValue = !isUnsigned ? left : left.Unwrap();
          double a = leftValue.ToDouble();
          Operand rightValue = !isUnsigned ? right : right.Unwrap();
          double b = rightValue.ToDouble();
          return new DoubleCell(a - b);
        }
    }
    // Reached for any combined type code that none of the cases handle.
    throw new InvalidOperationException();
  }

  /// <summary>
  /// Multiplies the two operands using the same type selection and unsigned/checked choices as
  /// Subtract. There is no pointer case.
  /// </summary>
  public Operand Multiply(Operand left, Operand right, bool checkOverflow, bool isUnsigned)
  {
    TypeCode typeCode = GetBinaryNumericType(left, right);
    switch (typeCode)
    {
      case TypeCode.Int32:
        {
          int result;
          if (isUnsigned)
          {
            uint a = left.ToUInt32();
            uint b = right.ToUInt32();
            uint product;
            // Unchecked unsigned multiplication keeps only the low 32 bits, so 0x10000 * 0x10000
            // gives 0. The checked branch throws OverflowException for that input.
            if (!checkOverflow)
              product = a * b;
            else
              product = checked (a * b);
            result = (int) product;
          }
          else
          {
            int a = left.ToInt322();
            int b = right.ToInt322();
            if (!checkOverflow)
              result = a * b;
            else
              result = checked (a * b);
          }
          return new Int32Accessor(result);
        }
      case TypeCode.Int64:
        {
          long result;
          if (isUnsigned)
          {
            ulong a = left.ToUInt64();
            ulong b = right.ToUInt64();
            ulong product;
            if (!checkOverflow)
              product = a * b;
            else
              product = checked (a * b);
            result = (long) product;
          }
          else
          {
            long a = left.ToInt642();
            long b = right.ToInt642();
            if (!checkOverflow)
              result = a * b;
            else
              result = checked (a * b);
          }
          return new Int64Accessor(result);
        }
      case TypeCode.Single:
        {
          Operand leftValue = !isUnsigned ? left : left.Unwrap();
          float a = leftValue.ToSingle();
          Operand rightValue = !isUnsigned ? right : right.Unwrap();
          float b = rightValue.ToSingle();
          return new Float32Value(a * b);
        }
      case TypeCode.Double:
        {
          Operand leftValue = !isUnsigned ? left : left.Unwrap();
          double a = leftValue.ToDouble();
          Operand rightValue = !isUnsigned ? right : right.Unwrap();
          double b = rightValue.ToDouble();
          return new DoubleCell(a * b);
        }
    }
    throw new InvalidOperationException();
  }

  /// <summary>
  /// Divides left by right. It takes no overflow flag, so integer overflow is never checked
  /// explicitly.
  /// </summary>
  public Operand Divide(Operand left, Operand right, bool isUnsigned)
  {
    TypeCode typeCode = GetBinaryNumericType(left, right);
    switch (typeCode)
    {
      case TypeCode.Int32:
        {
          int result;
          if (isUnsigned)
          {
            uint a = left.ToUInt32();
            uint b = right.ToUInt32();
            // Unsigned division can differ from signed division. 0xFFFFFFFE / 2 is 0x7FFFFFFF
            // unsigned, but as signed -2 / 2 it is -1. A zero divisor throws
            // DivideByZeroException.
            result = (int) (a / b);
          }
          else
          {
            int a = left.ToInt322();
            int b = right.ToInt322();
            // Signed division truncates toward zero, so -7 / 2 gives -3. A zero divisor throws
            // DivideByZeroException.
            result = a / b;
          }
          return new Int32Accessor(result);
        }
      case TypeCode.Int64:
        {
          long result;
          if (isUnsigned)
          {
            ulong a = left.ToUInt64();
            ulong b = right.ToUInt64();
            result = (long) (a / b);
          }
          else
          {
            long a = left.ToInt642();
            long b = right.ToInt642();
            result = a / b;
          }
          return new Int64Accessor(result);
        }
      case TypeCode.Single:
        {
          Operand leftValue = !isUnsigned ? left : left.Unwrap();
          float a = leftValue.ToSingle();
          Operand rightValue = !isUnsigned ? right : right.Unwrap();
          float b = rightValue.ToSingle();
          // Float division by zero does not throw. Under IEEE 754 it gives infinity, or NaN for 0
          // / 0.
          return new Float32Value(a / b);
        }
      case TypeCode.Double:
        {
          Operand leftValue = !isUnsigned ? left : left.Unwrap();
          double a = leftValue.ToDouble();
          Operand rightValue = !isUnsigned ? right : right.Unwrap();
          double b = rightValue.ToDouble();
          return new DoubleCell(a / b);
        }
    }
    throw new InvalidOperationException();
  }

  /// <summary>
  /// Computes the integer remainder of left divided by right. The type is taken from the left
  /// operand alone, so no float or pointer remainder exists here.
  /// </summary>
  public Operand Remainder(Operand left, Operand right, bool isUnsigned)
  {
    TypeCode typeCode = left.GetTypeCode();
    if (typeCode == TypeCode.Int32)
    {
      if (isUnsigned)
      {
        uint a = left.ToUInt32();
        uint b = right.ToUInt32();
        // An unsigned remainder treats both values as unsigned: as uint, -1 % 3 becomes 4294967295
        // % 3, which is 0.
        return new Int32Accessor((int) (a % b));
      }
      int signedA = left.ToInt322();
      int signedB = right.ToInt322();
      // A signed remainder takes the sign of the dividend, so -7 % 3 gives -1. A zero divisor
      // throws DivideByZeroException.
      return new Int32Accessor(signedA % signedB);
    }
    if (typeCode == TypeCode.Int64)
    {
      if (isUnsigned)
      {
        ulong a = left.ToUInt64();
        ulong b = right.ToUInt64();
        return new Int64Accessor((long) (a % b));
      }
      long signedA = left.ToInt642();
      long signedB = right.ToInt642();
      return new Int64Accessor(signedA % signedB);
    }
    // Any left type other than Int32 or Int64 ends here.
    throw new InvalidOperationException();
  }

  /// <summary>
  /// Gives the one TypeCode that Subtract, Multiply and Divide switch on. A pointer operand
  /// (UInt32 or UInt64) makes the result that pointer code; otherwise the wider of Int32, Int64,
  /// Single and Double wins. Any other code comes back as it is, so the caller throws.
  /// </summary>
  private static TypeCode GetBinaryNumericType(Operand left, Operand right)
  {
    TypeCode leftCode = left.GetTypeCode();
    TypeCode rightCode = right.GetTypeCode();
    if (leftCode == TypeCode.UInt32 || leftCode == TypeCode.UInt64)
      return leftCode;
    if (rightCode == TypeCode.UInt32 || rightCode == TypeCode.UInt64)
      return rightCode;
    // TypeCode numbers Int32, UInt32, Int64, UInt64, Single and Double in that order. With the
    // pointer codes gone, a code in that range is one of the four arithmetic types, and the
    // larger code is the wider type.
    if (leftCode < TypeCode.Int32 || leftCode > TypeCode.Double)
      return leftCode;
    if (rightCode < TypeCode.Int32 || rightCode > TypeCode.Double)
      return rightCode;
    return leftCode > rightCode ? leftCode : rightCode;
  }
}
