/*
 * Wraps interpreter values in typed holders that share one Operand interface. Each holder reads
 * and writes its value as object, clones itself, reports its type and converts to other numeric
 * forms. Fixed-width integer holders convert by plain casts. The pointer and native-integer
 * holders keep a second, width-matched Int32 or Int64 holder, which SetValue rebuilds on each
 * write, and pass most conversions to it. Holders derived from MemoryAccessorBase report
 * themselves as references and read or write a location somewhere else: another operand, a pair of
 * operands, a reflected field or an array element.
 */
using System;
using System.Reflection;

public partial class ValueAccessors
{
	/// <summary>
	/// The common face of every holder. A holder that derives from Operand directly only keeps its
	/// value; whatever it does not override is answered by the BaseAccessor that AsReference gives.
	/// </summary>
	public abstract class Operand
	{
		public virtual Type GetValueType()
		{
			return this.AsReference().GetValueType();
		}

		public virtual TypeCode GetTypeCode()
		{
			return this.AsReference().GetTypeCode();
		}

		public abstract ValueAccessors.Operand Clone();

		public abstract object GetValue();

		public abstract void SetValue(object value);

		public abstract ValueAccessors.BaseAccessor AsReference();

		public virtual ValueAccessors.Operand Unwrap()
		{
			return this.AsReference().Unwrap();
		}

		public virtual bool IsReference()
		{
			return false;
		}

		public virtual bool ToBoolean()
		{
			return this.AsReference().ToBoolean();
		}

		public virtual char ToChar()
		{
			return this.AsReference().ToChar();
		}

		public virtual byte ToByte()
		{
			return this.AsReference().ToByte();
		}

		public virtual sbyte ToSByte()
		{
			return this.AsReference().ToSByte();
		}

		public virtual short ToInt16()
		{
			return this.AsReference().ToInt16();
		}

		public virtual int ToInt322()
		{
			return this.AsReference().ToInt322();
		}

		public virtual long ToInt642()
		{
			return this.AsReference().ToInt642();
		}

		public virtual ushort ToUInt16()
		{
			return this.AsReference().ToUInt16();
		}

		public virtual uint ToUInt32()
		{
			return this.AsReference().ToUInt32();
		}

		public virtual ulong ToUInt64()
		{
			return this.AsReference().ToUInt64();
		}

		public virtual float ToSingle()
		{
			return this.AsReference().ToSingle();
		}

		public virtual double ToDouble()
		{
			return this.AsReference().ToDouble();
		}

		public virtual IntPtr ToIntPtr()
		{
			return this.AsReference().ToIntPtr();
		}

		public virtual UIntPtr ToUIntPtr()
		{
			return this.AsReference().ToUIntPtr();
		}

		public virtual unsafe void* ToPointer2()
		{
			return this.AsReference().ToPointer2();
		}

		public virtual object ConvertTo(Type type, bool unsigned)
		{
			return this.AsReference().ConvertTo(type, unsigned);
		}
	}

	/// <summary>
	/// Base of the holders that stand on their own. A conversion that a holder gives no form for
	/// throws InvalidCastException.
	/// </summary>
	public abstract class BaseAccessor : ValueAccessors.Operand
	{
		public override Type GetValueType()
		{
			return typeof(object);
		}

		public override TypeCode GetTypeCode()
		{
			return TypeCode.Object;
		}

		public override ValueAccessors.BaseAccessor AsReference()
		{
			return this;
		}

		public override ValueAccessors.Operand Unwrap()
		{
			return this;
		}

		public override bool ToBoolean()
		{
			throw new InvalidCastException();
		}

		public override char ToChar()
		{
			throw new InvalidCastException();
		}

		public override byte ToByte()
		{
			throw new InvalidCastException();
		}

		public override sbyte ToSByte()
		{
			throw new InvalidCastException();
		}

		public override short ToInt16()
		{
			throw new InvalidCastException();
		}

		public override int ToInt322()
		{
			throw new InvalidCastException();
		}

		public override long ToInt642()
		{
			throw new InvalidCastException();
		}

		public override ushort ToUInt16()
		{
			throw new InvalidCastException();
		}

		public override uint ToUInt32()
		{
			throw new InvalidCastException();
		}

		public override ulong ToUInt64()
		{
			throw new InvalidCastException();
		}

		public override float ToSingle()
		{
			throw new InvalidCastException();
		}

		public override double ToDouble()
		{
			throw new InvalidCastException();
		}

		public override IntPtr ToIntPtr()
		{
			throw new InvalidCastException();
		}

		public override UIntPtr ToUIntPtr()
		{
			throw new InvalidCastException();
		}

		public override unsafe void* ToPointer2()
		{
			return this.ToIntPtr().ToPointer();
		}

		/// <summary>
		/// Converts with range checks: a value that does not fit the target throws
		/// OverflowException. With unsigned set the value is read through Unwrap first, so an Int64
		/// -1 stands for 18446744073709551615. Targets other than the integer types, Double, IntPtr
		/// and UIntPtr throw ArgumentException.
		/// </summary>
		public override object ConvertTo(Type type, bool unsigned)
		{
			ValueAccessors.Operand source = unsigned ? this.Unwrap() : this;
			object value = unsigned ? (object)source.ToUInt64() : source.ToInt642();
			if (type == typeof(IntPtr))
			{
				return new IntPtr(Convert.ToInt64(value));
			}
			if (type == typeof(UIntPtr))
			{
				return new UIntPtr(Convert.ToUInt64(value));
			}
			switch (Type.GetTypeCode(type))
			{
				case TypeCode.SByte:
				case TypeCode.Byte:
				case TypeCode.Int16:
				case TypeCode.UInt16:
				case TypeCode.Int32:
				case TypeCode.UInt32:
				case TypeCode.Int64:
				case TypeCode.UInt64:
					return Convert.ChangeType(value, Type.GetTypeCode(type));
				case TypeCode.Double:
					return source.ToDouble();
			}
			throw new ArgumentException();
		}
	}

	/// <summary>
	/// Picks the holder for a value of the given type: pointers, enums, the primitive types, string,
	/// the native integers, methods and arrays each get their own, any other value type a
	/// ValueTypeAccessor and anything else an ObjectAccessor.
	/// </summary>
	public static ValueAccessors.Operand CreateAccessor(Type type, object value)
	{
		if (type.IsPointer)
		{
			return new ValueAccessors.IndirectAccessor(value, type);
		}
		if (type.IsEnum)
		{
			return new ValueAccessors.EnumAccessor((Enum)value);
		}
		switch (Type.GetTypeCode(type))
		{
			case TypeCode.Boolean:
				return new ValueAccessors.BooleanCell(Convert.ToBoolean(value));
			case TypeCode.Char:
				return new ValueAccessors.CharCell(Convert.ToChar(value));
			case TypeCode.SByte:
				return new ValueAccessors.SByteAccessor(Convert.ToSByte(value));
			case TypeCode.Byte:
				return new ValueAccessors.ByteCell(Convert.ToByte(value));
			case TypeCode.Int16:
				return new ValueAccessors.Int16Cell(Convert.ToInt16(value));
			case TypeCode.UInt16:
				return new ValueAccessors.UInt16Cell(Convert.ToUInt16(value));
			case TypeCode.Int32:
				return new ValueAccessors.Int32Accessor(Convert.ToInt32(value));
			case TypeCode.UInt32:
				return new ValueAccessors.UInt32Accessor(Convert.ToUInt32(value));
			case TypeCode.Int64:
				return new ValueAccessors.Int64Accessor(Convert.ToInt64(value));
			case TypeCode.UInt64:
				return new ValueAccessors.UInt64Accessor(Convert.ToUInt64(value));
			case TypeCode.Single:
				return new ValueAccessors.Float32Value(Convert.ToSingle(value));
			case TypeCode.Double:
				return new ValueAccessors.DoubleCell(Convert.ToDouble(value));
			case TypeCode.String:
				return new ValueAccessors.StringCell((string)value);
		}
		if (type == typeof(IntPtr))
		{
			return new ValueAccessors.NativeIntAccessor((IntPtr)value);
		}
		if (type == typeof(UIntPtr))
		{
			return new ValueAccessors.NativeUIntAccessor((UIntPtr)value);
		}
		if (typeof(MethodBase).IsAssignableFrom(type))
		{
			return new ValueAccessors.MethodAccessor((MethodBase)value);
		}
		if (type.IsArray)
		{
			return new ValueAccessors.ArrayAccessor((Array)value);
		}
		if (type.IsValueType)
		{
			return new ValueAccessors.ValueTypeAccessor(value);
		}
		return new ValueAccessors.ObjectAccessor(value);
	}

	/// <summary>
	/// A reference that reads and writes another operand.
	/// </summary>
	public static ValueAccessors.Operand CreateReference(ValueAccessors.Operand target)
	{
		return new ValueAccessors.ForwardingAccessor(target);
	}

	/// <summary>
	/// A reference that writes both operands and reads the first.
	/// </summary>
	public static ValueAccessors.Operand CreateReference(ValueAccessors.Operand first, ValueAccessors.Operand second)
	{
		return new ValueAccessors.PairAccessor(first, second);
	}

	public static ValueAccessors.Operand CreateReference(FieldInfo field, object target)
	{
		return new ValueAccessors.FieldAccessor(field, target);
	}

	public static ValueAccessors.Operand CreateReference(Array array, int index)
	{
		return new ValueAccessors.ArrayElementAccessor(array, index);
	}

	private sealed partial class SByteAccessor : ValueAccessors.Operand
	{
		public override object GetValue()
		{
			return this.sByteValue;
		}

		public override void SetValue(object value)
		{
			// Convert.ToSByte range-checks numbers and parses strings, so 200 throws
			// OverflowException and "abc" throws FormatException instead of wrapping.
			this.sByteValue = Convert.ToSByte(value);
		}

		/// <summary>
		/// Widens through ToInt322, which sign-extends, so -5 becomes the Int32 -5 rather than 251.
		/// </summary>
		public override ValueAccessors.BaseAccessor AsReference()
		{
			return new ValueAccessors.Int32Accessor(this.ToInt322());
		}

		public override sbyte ToSByte()
		{
			return this.sByteValue;
		}

		public override byte ToByte()
		{
			// Keeps the low eight bits; in an unchecked context -1 becomes 255 and 100 stays 100.
			return (byte)this.sByteValue;
		}

		public override short ToInt16()
		{
			return this.sByteValue;
		}

		public override ushort ToUInt16()
		{
			// Sign extension happens before the reinterpretation, so -1 becomes 65535 and -128
			// becomes 65408.
			return (ushort)this.sByteValue;
		}

		public override int ToInt322()
		{
			return this.sByteValue;
		}

		public override uint ToUInt32()
		{
			// By the same rule -1 becomes 4294967295.
			return (uint)this.sByteValue;
		}
	}

	private sealed partial class UInt32Accessor : ValueAccessors.Operand
	{
		private uint uint32Value;

		public UInt32Accessor(uint value)
		{
			this.uint32Value = value;
		}

		/// <summary>
		/// The number is copied, so the clone and the original change independently.
		/// </summary>
		public override ValueAccessors.Operand Clone()
		{
			return new ValueAccessors.UInt32Accessor(this.uint32Value);
		}

		public override object GetValue()
		{
			return this.uint32Value;
		}

		public override void SetValue(object value)
		{
			// Convert.ToUInt32 throws OverflowException for negative or too-large input such as
			// -1, rather than wrapping.
			this.uint32Value = Convert.ToUInt32(value);
		}

		public override ValueAccessors.BaseAccessor AsReference()
		{
			// Reinterprets through ToInt322, so 4294967295 reaches the Int32 holder as -1 when the
			// cast runs unchecked.
			return new ValueAccessors.Int32Accessor(this.ToInt322());
		}

		public override sbyte ToSByte()
		{
			// Only the low eight bits survive: 300 (0x12C) gives 44 (0x2C), and 255 gives -1.
			return (sbyte)this.uint32Value;
		}

		public override byte ToByte()
		{
			return (byte)this.uint32Value;
		}

		public override short ToInt16()
		{
			return (short)this.uint32Value;
		}

		public override ushort ToUInt16()
		{
			return (ushort)this.uint32Value;
		}

		public override int ToInt322()
		{
			// When unchecked, values above 2147483647 turn negative; for example, 3000000000
			// becomes -1294967296.
			return (int)this.uint32Value;
		}

		public override uint ToUInt32()
		{
			return this.uint32Value;
		}

		public override float ToSingle()
		{
			return this.uint32Value;
		}

		public override double ToDouble()
		{
			return this.uint32Value;
		}
	}

	private sealed partial class UInt64Accessor : ValueAccessors.Operand
	{
		private ulong uint64Value;

		public UInt64Accessor(ulong value)
		{
			this.uint64Value = value;
		}

		public override Type GetValueType()
		{
			return typeof(ulong);
		}

		public override ValueAccessors.Operand Clone()
		{
			return new ValueAccessors.UInt64Accessor(this.uint64Value);
		}

		public override object GetValue()
		{
			return this.uint64Value;
		}

		public override void SetValue(object value)
		{
			this.uint64Value = Convert.ToUInt64(value);
		}

		/// <summary>
		/// The bits are reinterpreted as signed, so 18446744073709551615 becomes -1 in the Int64
		/// holder when unchecked.
		/// </summary>
		public override ValueAccessors.BaseAccessor AsReference()
		{
			return new ValueAccessors.Int64Accessor(this.ToInt642());
		}

		public override sbyte ToSByte()
		{
			return (sbyte)this.uint64Value;
		}

		public override byte ToByte()
		{
			return (byte)this.uint64Value;
		}

		public override short ToInt16()
		{
			return (short)this.uint64Value;
		}

		public override ushort ToUInt16()
		{
			return (ushort)this.uint64Value;
		}

		public override int ToInt322()
		{
			return (int)this.uint64Value;
		}

		public override uint ToUInt32()
		{
			return (uint)this.uint64Value;
		}

		public override long ToInt642()
		{
			return (long)this.uint64Value;
		}

		public override ulong ToUInt64()
		{
			return this.uint64Value;
		}

		public override float ToSingle()
		{
			return this.uint64Value;
		}

		public override double ToDouble()
		{
			return this.uint64Value;
		}
	}

	/// <summary>
	/// Holds any object without type checks; its truth value only says whether that object is null.
	/// </summary>
	private sealed class ObjectAccessor : ValueAccessors.BaseAccessor
	{
		private object objectValue;

		public ObjectAccessor(object value)
		{
			this.objectValue = value;
		}

		public override TypeCode GetTypeCode()
		{
			return TypeCode.Object;
		}

		public override ValueAccessors.Operand Clone()
		{
			// The clone shares the same object reference; only the holder is new.
			return new ValueAccessors.ObjectAccessor(this.objectValue);
		}

		public override object GetValue()
		{
			return this.objectValue;
		}

		public override void SetValue(object value)
		{
			this.objectValue = value;
		}

		public override bool ToBoolean()
		{
			return this.objectValue != null;
		}
	}

	private sealed partial class IndirectAccessor : ValueAccessors.BaseAccessor
	{
		private object boxedObject;

		private ValueAccessors.Operand innerAccessor;

		private Type pointerType;

		public IndirectAccessor(object value, Type type)
		{
			this.pointerType = type;
			this.SetValue(value);
		}

		/// <summary>
		/// Turns a boxed unmanaged pointer into an integer holder that matches the process word
		/// size: Int32 when pointers are 4 bytes, otherwise Int64. A null value gives address zero.
		/// A non-null value that is not a System.Reflection.Pointer makes Pointer.Unbox throw
		/// ArgumentException.
		/// </summary>
		private static unsafe ValueAccessors.Operand CreatePointerAccessor(object value)
		{
			IntPtr pointer = (value != null) ? new IntPtr(Pointer.Unbox(value)) : IntPtr.Zero;
			if (IntPtr.Size == 4)
			{
				return new ValueAccessors.Int32Accessor(pointer.ToInt32());
			}
			return new ValueAccessors.Int64Accessor(pointer.ToInt64());
		}

		public override Type GetValueType()
		{
			return this.pointerType;
		}

		public override TypeCode GetTypeCode()
		{
			// Pointers are reported as unsigned values of the word size, UInt32 in a 32-bit
			// process and UInt64 otherwise, even though the inner holder is signed.
			if (IntPtr.Size != 4)
			{
				return TypeCode.UInt64;
			}
			return TypeCode.UInt32;
		}

		public override ValueAccessors.Operand Clone()
		{
			return new ValueAccessors.IndirectAccessor(this.boxedObject, this.pointerType);
		}

		public override object GetValue()
		{
			return this.boxedObject;
		}

		public override void SetValue(object value)
		{
			// The boxed pointer and its integer view are replaced together, so after each write
			// the conversions below see the address of the value just stored.
			this.boxedObject = value;
			this.innerAccessor = ValueAccessors.IndirectAccessor.CreatePointerAccessor(value);
		}

		public override bool ToBoolean()
		{
			return this.boxedObject != null;
		}

		public override sbyte ToSByte()
		{
			// Each numeric conversion is passed to the integer view that was built from the
			// address.
			return this.innerAccessor.ToSByte();
		}

		public override short ToInt16()
		{
			return this.innerAccessor.ToInt16();
		}

		public override int ToInt322()
		{
			return this.innerAccessor.ToInt322();
		}

		public override long ToInt642()
		{
			return this.innerAccessor.ToInt642();
		}

		public override byte ToByte()
		{
			return this.innerAccessor.ToByte();
		}

		public override ushort ToUInt16()
		{
			return this.innerAccessor.ToUInt16();
		}

		public override uint ToUInt32()
		{
			return this.innerAccessor.ToUInt32();
		}

		public override ulong ToUInt64()
		{
			return this.innerAccessor.ToUInt64();
		}

		public override float ToSingle()
		{
			return this.innerAccessor.ToSingle();
		}

		public override double ToDouble()
		{
			return this.innerAccessor.ToDouble();
		}

		public override IntPtr ToIntPtr()
		{
			return this.innerAccessor.ToIntPtr();
		}

		public override UIntPtr ToUIntPtr()
		{
			return this.innerAccessor.ToUIntPtr();
		}

		public override unsafe void* ToPointer2()
		{
			// Unboxes the stored object directly and does not use the integer view. A null value
			// gives address zero, as in the other conversions.
			return (this.boxedObject != null) ? Pointer.Unbox(this.boxedObject) : null;
		}

		public override object ConvertTo(Type type, bool unsigned)
		{
			return this.innerAccessor.ConvertTo(type, unsigned);
		}
	}

	private sealed partial class ValueTypeAccessor : ValueAccessors.BaseAccessor
	{
		private object valueTypeValue;

		public ValueTypeAccessor(object value)
		{
			this.valueTypeValue = value;
		}

		public override Type GetValueType()
		{
			// Reports the general ValueType rather than the runtime type of the stored struct.
			return typeof(ValueType);
		}

		public override ValueAccessors.Operand Clone()
		{
			return new ValueAccessors.ValueTypeAccessor(this.valueTypeValue);
		}

		public override object GetValue()
		{
			return this.valueTypeValue;
		}

		public override void SetValue(object value)
		{
			// Null is accepted and stored. Any other value must be a boxed value type such as an
			// int or a struct, so a string or an array throws ArgumentException before the field
			// changes.
			if (value != null)
			{
				ValueType valueType = value as ValueType;
				if (valueType == null)
				{
					throw new ArgumentException();
				}
			}
			this.valueTypeValue = value;
		}
	}

	private sealed class ArrayAccessor : ValueAccessors.BaseAccessor
	{
		private Array arrayValue;

		/// <summary>
		/// Stores the array without checks; null is allowed and makes ToBoolean false.
		/// </summary>
		public ArrayAccessor(Array value)
		{
			this.arrayValue = value;
		}

		public override Type GetValueType()
		{
			return typeof(Array);
		}

		public override ValueAccessors.Operand Clone()
		{
			// The clone shares the same array instance, so element writes through either holder
			// are visible to both.
			return new ValueAccessors.ArrayAccessor(this.arrayValue);
		}

		public override object GetValue()
		{
			return this.arrayValue;
		}

		public override void SetValue(object value)
		{
			// A non-array argument fails the cast with InvalidCastException; null passes and
			// clears the holder.
			this.arrayValue = (Array)value;
		}

		public override bool ToBoolean()
		{
			return this.arrayValue != null;
		}
	}

	/// <summary>
	/// Base for holders that stand for a storage location rather than a value; every subclass
	/// answers true to IsReference.
	/// </summary>
	private abstract class MemoryAccessorBase : ValueAccessors.BaseAccessor
	{
		public override bool IsReference()
		{
			return true;
		}

		protected MemoryAccessorBase()
		{
		}
	}

	private sealed partial class ForwardingAccessor : ValueAccessors.MemoryAccessorBase
	{
		private ValueAccessors.Operand targetAccessor;

		public ForwardingAccessor(ValueAccessors.Operand target)
		{
			this.targetAccessor = target;
		}

		public override Type GetValueType()
		{
			return this.targetAccessor.GetValueType();
		}

		public override ValueAccessors.Operand Clone()
		{
			// The clone shares the target, so the copy still reads and writes the same location.
			return new ValueAccessors.ForwardingAccessor(this.targetAccessor);
		}

		public override object GetValue()
		{
			return this.targetAccessor.GetValue();
		}

		public override void SetValue(object value)
		{
			this.targetAccessor.SetValue(value);
		}

		public override bool ToBoolean()
		{
			// Truth reflects whether a target is present, not the value stored at it.
			return this.targetAccessor != null;
		}
	}

	/// <summary>
	/// Mirrors each write into two operands but reads, types and clones from the first alone.
	/// </summary>
	private sealed class PairAccessor : ValueAccessors.MemoryAccessorBase
	{
		private ValueAccessors.Operand firstAccessor;

		private ValueAccessors.Operand secondAccessor;

		public PairAccessor(ValueAccessors.Operand first, ValueAccessors.Operand second)
		{
			this.firstAccessor = first;
			this.secondAccessor = second;
		}

		public override Type GetValueType()
		{
			return this.firstAccessor.GetValueType();
		}

		public override ValueAccessors.Operand Clone()
		{
			// Both targets are shared with the clone, not copied.
			return new ValueAccessors.PairAccessor(this.firstAccessor, this.secondAccessor);
		}

		public override object GetValue()
		{
			return this.firstAccessor.GetValue();
		}

		public override void SetValue(object value)
		{
			// The first target is written first, and the second is then given what the first holds
			// afterwards, not the raw argument. Swapping these two lines would copy the old value
			// into the second target.
			this.firstAccessor.SetValue(value);
			this.secondAccessor.SetValue(this.firstAccessor.GetValue());
		}

		public override bool ToBoolean()
		{
			return this.firstAccessor != null;
		}
	}

	private sealed class FieldAccessor : ValueAccessors.MemoryAccessorBase
	{
		private FieldInfo fieldInfo;

		/// <summary>
		/// Instance whose field is accessed; for a static field FieldInfo ignores it, so null can
		/// be passed.
		/// </summary>
		private object targetObject;

		public FieldAccessor(FieldInfo field, object target)
		{
			this.fieldInfo = field;
			this.targetObject = target;
		}

		public override Type GetValueType()
		{
			// Returns the declared field type, not the runtime type of the current value.
			return this.fieldInfo.FieldType;
		}

		public override ValueAccessors.Operand Clone()
		{
			return new ValueAccessors.FieldAccessor(this.fieldInfo, this.targetObject);
		}

		public override object GetValue()
		{
			return this.fieldInfo.GetValue(this.targetObject);
		}

		public override void SetValue(object value)
		{
			// FieldInfo.SetValue checks the value against the field type and throws
			// ArgumentException on a mismatch. If the target is a boxed struct, the change lands
			// in that box.
			this.fieldInfo.SetValue(this.targetObject, value);
		}
	}

	private sealed class ArrayElementAccessor : ValueAccessors.MemoryAccessorBase
	{
		private Array arrayInstance;

		/// <summary>
		/// Position in a one-dimensional array; the index is checked only when an element is read
		/// or written.
		/// </summary>
		private int index;

		public ArrayElementAccessor(Array value, int index)
		{
			this.arrayInstance = value;
			this.index = index;
		}

		public override Type GetValueType()
		{
			// Uses the element type of the array's runtime type, so an object[] gives object even
			// when it holds strings.
			return this.arrayInstance.GetType().GetElementType();
		}

		public override ValueAccessors.Operand Clone()
		{
			return new ValueAccessors.ArrayElementAccessor(this.arrayInstance, this.index);
		}

		public override object GetValue()
		{
			// Array.GetValue(int) throws IndexOutOfRangeException for an index outside the bounds
			// and ArgumentException for a multi-dimensional array.
			return this.arrayInstance.GetValue(this.index);
		}

		public override void SetValue(object value)
		{
			// An element that cannot be cast to the array's element type makes Array.SetValue
			// throw InvalidCastException.
			this.arrayInstance.SetValue(value, this.index);
		}
	}

	private sealed partial class MethodAccessor : ValueAccessors.BaseAccessor
	{
		private MethodBase methodBase;

		public MethodAccessor(MethodBase value)
		{
			this.methodBase = value;
		}

		public override ValueAccessors.Operand Clone()
		{
			return new ValueAccessors.MethodAccessor(this.methodBase);
		}

		public override object GetValue()
		{
			return this.methodBase;
		}

		public override void SetValue(object value)
		{
			// A value that is not a method fails the cast with InvalidCastException; null is
			// stored and makes ToBoolean false.
			this.methodBase = (MethodBase)value;
		}

		public override bool ToBoolean()
		{
			return this.methodBase != null;
		}

		/// <summary>
		/// Returns the method's native entry point through its runtime handle; if no method is
		/// held, reading MethodHandle throws NullReferenceException.
		/// </summary>
		public override IntPtr ToIntPtr()
		{
			RuntimeMethodHandle methodHandle = this.methodBase.MethodHandle;
			return methodHandle.GetFunctionPointer();
		}
	}

	private sealed partial class NativeIntAccessor : ValueAccessors.BaseAccessor
	{
		private IntPtr nativeIntValue;

		private ValueAccessors.Operand innerAccessor;

		public NativeIntAccessor(IntPtr value)
		{
			this.SetValue(value);
		}

		/// <summary>
		/// Chooses the holder width from IntPtr.Size, so ToInt32 runs only where an IntPtr fits in
		/// 32 bits.
		/// </summary>
		private static ValueAccessors.Operand CreateIntPtrAccessor(IntPtr value)
		{
			if (IntPtr.Size == 4)
			{
				return new ValueAccessors.Int32Accessor(value.ToInt32());
			}
			return new ValueAccessors.Int64Accessor(value.ToInt64());
		}

		public override Type GetValueType()
		{
			return typeof(IntPtr);
		}

		public override TypeCode GetTypeCode()
		{
			// The type code follows the inner holder, so it changes with the process word size.
			return this.innerAccessor.GetTypeCode();
		}

		public override ValueAccessors.Operand Clone()
		{
			return new ValueAccessors.NativeIntAccessor(this.nativeIntValue);
		}

		public override object GetValue()
		{
			return this.nativeIntValue;
		}

		public override void SetValue(object value)
		{
			// Only a boxed IntPtr unboxes: another type throws InvalidCastException and null
			// throws NullReferenceException. The inner holder is rebuilt on each write so that the
			// delegated conversions match the new value.
			this.nativeIntValue = (IntPtr)value;
			this.innerAccessor = ValueAccessors.NativeIntAccessor.CreateIntPtrAccessor(this.nativeIntValue);
		}

		public override bool ToBoolean()
		{
			return this.nativeIntValue != IntPtr.Zero;
		}

		public override sbyte ToSByte()
		{
			return this.innerAccessor.ToSByte();
		}

		public override short ToInt16()
		{
			return this.innerAccessor.ToInt16();
		}

		public override int ToInt322()
		{
			return this.innerAccessor.ToInt322();
		}

		public override long ToInt642()
		{
			return this.innerAccessor.ToInt642();
		}

		public override byte ToByte()
		{
			return this.innerAccessor.ToByte();
		}

		public override ushort ToUInt16()
		{
			return this.innerAccessor.ToUInt16();
		}

		public override uint ToUInt32()
		{
			return this.innerAccessor.ToUInt32();
		}

		public override ulong ToUInt64()
		{
			return this.innerAccessor.ToUInt64();
		}

		public override float ToSingle()
		{
			return this.innerAccessor.ToSingle();
		}

		public override double ToDouble()
		{
			return this.innerAccessor.ToDouble();
		}

		public override IntPtr ToIntPtr()
		{
			// Returned as stored, without a round trip through the inner holder.
			return this.nativeIntValue;
		}

		public override UIntPtr ToUIntPtr()
		{
			return this.innerAccessor.ToUIntPtr();
		}

		public override unsafe void* ToPointer2()
		{
			return this.nativeIntValue.ToPointer();
		}

		public override object ConvertTo(Type type, bool unsigned)
		{
			return this.innerAccessor.ConvertTo(type, unsigned);
		}
	}

	private sealed partial class NativeUIntAccessor : ValueAccessors.BaseAccessor
	{
		private UIntPtr nativeUIntValue;

		private ValueAccessors.Operand innerAccessor;

		public NativeUIntAccessor(UIntPtr value)
		{
			this.SetValue(value);
		}

		/// <summary>
		/// In a 32-bit process the unsigned value is reinterpreted as signed, so 4294967295 is held
		/// as -1 when the cast runs unchecked; the 64-bit branch does the same with long.
		/// </summary>
		private static ValueAccessors.Operand CreateUIntPtrAccessor(UIntPtr value)
		{
			if (IntPtr.Size == 4)
			{
				return new ValueAccessors.Int32Accessor((int)value.ToUInt32());
			}
			return new ValueAccessors.Int64Accessor((long)value.ToUInt64());
		}

		public override Type GetValueType()
		{
			return typeof(UIntPtr);
		}

		public override TypeCode GetTypeCode()
		{
			return this.innerAccessor.GetTypeCode();
		}

		public override ValueAccessors.Operand Clone()
		{
			return new ValueAccessors.NativeUIntAccessor(this.nativeUIntValue);
		}

		public override object GetValue()
		{
			return this.nativeUIntValue;
		}

		public override void SetValue(object value)
		{
			// Only a boxed UIntPtr unboxes, and the inner holder is rebuilt on each write.
			this.nativeUIntValue = (UIntPtr)value;
			this.innerAccessor = ValueAccessors.NativeUIntAccessor.CreateUIntPtrAccessor(this.nativeUIntValue);
		}

		public override bool ToBoolean()
		{
			return this.nativeUIntValue != UIntPtr.Zero;
		}

		public override sbyte ToSByte()
		{
			return this.innerAccessor.ToSByte();
		}

		public override short ToInt16()
		{
			return this.innerAccessor.ToInt16();
		}

		public override int ToInt322()
		{
			return this.innerAccessor.ToInt322();
		}

		public override long ToInt642()
		{
			return this.innerAccessor.ToInt642();
		}

		public override byte ToByte()
		{
			return this.innerAccessor.ToByte();
		}

		public override ushort ToUInt16()
		{
			return this.innerAccessor.ToUInt16();
		}

		public override uint ToUInt32()
		{
			return this.innerAccessor.ToUInt32();
		}

		public override ulong ToUInt64()
		{
			return this.innerAccessor.ToUInt64();
		}

		public override float ToSingle()
		{
			return this.innerAccessor.ToSingle();
		}

		public override double ToDouble()
		{
			return this.innerAccessor.ToDouble();
		}

		public override IntPtr ToIntPtr()
		{
			return this.innerAccessor.ToIntPtr();
		}

		public override UIntPtr ToUIntPtr()
		{
			// Returned as stored, so it keeps an unsigned value that the signed inner holder would
			// show as negative.
			return this.nativeUIntValue;
		}

		public override unsafe void* ToPointer2()
		{
			return this.nativeUIntValue.ToPointer();
		}

		public override object ConvertTo(Type type, bool unsigned)
		{
			return this.innerAccessor.ConvertTo(type, unsigned);
		}
	}

	private sealed partial class EnumAccessor : ValueAccessors.BaseAccessor
	{
		private Enum enumValue;

		private ValueAccessors.Operand innerAccessor;

		public EnumAccessor(Enum value)
		{
			this.SetValue(value);
		}

		public override Type GetValueType()
		{
			return this.enumValue.GetType();
		}

		public override TypeCode GetTypeCode()
		{
			// Follows the holder of the underlying integer, so a long-based enum reports Int64.
			return this.innerAccessor.GetTypeCode();
		}

		public override ValueAccessors.Operand Clone()
		{
			return new ValueAccessors.EnumAccessor(this.enumValue);
		}

		public override object GetValue()
		{
			return this.enumValue;
		}

		public override void SetValue(object value)
		{
			// Only a boxed enum unboxes, and the holder of its underlying integer is rebuilt on each
			// write.
			this.enumValue = (Enum)value;
			this.innerAccessor = ValueAccessors.CreateAccessor(Enum.GetUnderlyingType(this.enumValue.GetType()), this.enumValue);
		}

		public override bool ToBoolean()
		{
			return this.innerAccessor.ToBoolean();
		}

		public override sbyte ToSByte()
		{
			return this.innerAccessor.ToSByte();
		}

		public override short ToInt16()
		{
			return this.innerAccessor.ToInt16();
		}

		public override int ToInt322()
		{
			return this.innerAccessor.ToInt322();
		}

		public override long ToInt642()
		{
			return this.innerAccessor.ToInt642();
		}

		public override byte ToByte()
		{
			return this.innerAccessor.ToByte();
		}

		public override ushort ToUInt16()
		{
			return this.innerAccessor.ToUInt16();
		}

		public override uint ToUInt32()
		{
			return this.innerAccessor.ToUInt32();
		}

		public override ulong ToUInt64()
		{
			return this.innerAccessor.ToUInt64();
		}

		public override float ToSingle()
		{
			return this.innerAccessor.ToSingle();
		}

		public override double ToDouble()
		{
			return this.innerAccessor.ToDouble();
		}

		public override IntPtr ToIntPtr()
		{
			return this.innerAccessor.ToIntPtr();
		}

		public override UIntPtr ToUIntPtr()
		{
			return this.innerAccessor.ToUIntPtr();
		}

		public override object ConvertTo(Type type, bool unsigned)
		{
			return this.innerAccessor.ConvertTo(type, unsigned);
		}
	}
}
