/*
 * Declares how typed values convert to and from element arrays. Serializers and deserializers are
 * looked up either generically by T or by Type, and the Type-based deserializer also gives the
 * element count to read.
 */
using System;

namespace Garretor.Comms.Serializations
{
	public interface ISerializationFactory<TEle>
	{
		ISerializer<T, TEle> GetSerializer<T>();
		IDeserializer<T, TEle> GetDeserializer<T>();
		ISerializer<object, TEle> GetSerializer(Type type);
		(IDeserialization<TEle> deserialization, int blockCount) GetDeserializer(Type type);
	}

	public interface ISerializer<T, TEle>
	{
		bool TrySerialize(T input, out TEle[] output);
	}

	public interface IDeserializer<T, TEle>
	{
		/// <summary>
		/// How many elements a T takes.
		/// </summary>
		int Length { get; }
		bool TryDeserialize(TEle[] input, out T output);
	}

	public interface IDeserialization<TEle>
	{
		bool TryDeserialize(TEle[] input, Type type, out object output);
	}
}
