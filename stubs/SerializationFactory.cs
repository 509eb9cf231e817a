// Stand-in for the caller's serializers: a factory that really converts two types, not the
// device's own data formats. bool takes one word, 0 or 1; text takes four words, one char a word.
using System;
using System.Collections.Generic;

using Garretor.Comms.Serializations;

namespace Garretor.Comms.Stubs
{
	public class SerializationFactory
		: ISerializationFactory<short>
	{
		private readonly Dictionary<Type, Serialization> _serializations = new Dictionary<Type, Serialization>
		{
			[typeof(bool)] = new BoolSerializer(),
			[typeof(string)] = new TextSerializer(),
		};

		public ISerializer<T, short> GetSerializer<T>() => (ISerializer<T, short>)this._serializations[typeof(T)];
		public IDeserializer<T, short> GetDeserializer<T>() => (IDeserializer<T, short>)this._serializations[typeof(T)];
		/// <summary>
		/// A type other than bool or string throws KeyNotFoundException from the dictionary lookup.
		/// </summary>
		public ISerializer<object, short> GetSerializer(Type type) => this._serializations[type];
		public (IDeserialization<short> deserialization, int blockCount) GetDeserializer(Type type)
		{
			var serialization = this._serializations[type];
			// blockCount is the serializer's fixed Length and is not worked out from the type.
			return (serialization, serialization.Length);
		}
	}

	/// <summary>
	/// The Type-based side of a serializer.
	/// </summary>
	public abstract class Serialization
		: ISerializer<object, short>, IDeserialization<short>
	{
		public abstract int Length { get; }
		public abstract bool TrySerialize(object input, out short[] output);
		public abstract bool TryDeserialize(short[] input, Type type, out object output);
	}

	public abstract class Serializer<T>
		: Serialization, ISerializer<T, short>, IDeserializer<T, short>
	{
		public abstract bool TrySerialize(T input, out short[] output);
		public abstract bool TryDeserialize(short[] input, out T output);

		public override bool TrySerialize(object input, out short[] output) => this.TrySerialize((T)input, out output);
		/// <summary>
		/// The type argument is ignored; the words are always read as T.
		/// </summary>
		public override bool TryDeserialize(short[] input, Type type, out object output)
		{
			var ok = this.TryDeserialize(input, out T value);
			output = ok ? value : null;
			return ok;
		}
	}

	public class BoolSerializer
		: Serializer<bool>
	{
		public override int Length => 1;

		public override bool TrySerialize(bool input, out short[] output)
		{
			output = new short[] { (short)(input ? 1 : 0) };
			return true;
		}

		public override bool TryDeserialize(short[] input, out bool output)
		{
			output = input is [1];
			return input is [0 or 1];
		}
	}

	public class TextSerializer
		: Serializer<string>
	{
		public override int Length => 4;

		/// <summary>
		/// Pads with zero words; refuses a text longer than <see cref="Length"/>.
		/// </summary>
		public override bool TrySerialize(string input, out short[] output)
		{
			output = input.Length <= this.Length
				? Array.ConvertAll(input.PadRight(this.Length, '\0').ToCharArray(), c => (short)c)
				: null;
			return output != null;
		}

		public override bool TryDeserialize(short[] input, out string output)
		{
			output = new string(Array.ConvertAll(input, w => (char)w)).TrimEnd('\0');
			return input.Length == this.Length;
		}
	}
}
