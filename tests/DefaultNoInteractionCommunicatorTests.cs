/*
 * xUnit tests that drive both communicators against an in-memory MemoryDevice and the stub
 * SerializationFactory. Results are checked through the device's arrays and its access record.
 * xUnit builds a new class instance for each test, so every test starts with zeroed memory, an
 * empty record and a fresh FakeLogger. The older two-parameter communicator is checked through
 * INoInteractionCommunicator<int>, using the alias codes.
 */
using System;

using Garretor.Comms.Communicators;
using Garretor.Comms.Stubs;

using Microsoft.Extensions.Logging.Testing;

using Xunit;

namespace Garretor.Comms.Tests
{
	public class DefaultNoInteractionCommunicatorTests
	{
		private readonly MemoryDevice _device = new MemoryDevice(16);
		private readonly FakeLogger<DefaultNoInteractionCommunicator<int, short, object>> _logger = new FakeLogger<DefaultNoInteractionCommunicator<int, short, object>>();
		private readonly DefaultNoInteractionCommunicator<int, short, object> _communicator;

		public DefaultNoInteractionCommunicatorTests()
		{
			this._communicator = new DefaultNoInteractionCommunicator<int, short, object>(this._device, new SerializationFactory(), this._logger);
		}

		[Fact]
		public void BAreaSignalsReadBackAndAreRecordedOnlyWhenAsked()
		{
			Assert.Equal(ExecuteCode.OK, this._communicator.SetBoolBArea(2, true).Code);
			// The trailing false turns recording off, so this write and the single-bit read below
			// leave no entry in the record.
			Assert.Equal(ExecuteCode.OK, this._communicator.SetBoolsBArea(3, new[] { true, false, true }, false).Code);

			Assert.True(this._communicator.GetBoolBArea(2, false).Result);
			// Reading four bits from 2 gives bit 2 true, then 3 true, 4 false and 5 true from the
			// run written at 3.
			Assert.Equal(new[] { true, true, false, true }, this._communicator.GetBoolsBArea(2, 4).Result);
			Assert.Equal(new[] { "WriteBool 2", "ReadBools 2" }, this._device.Record);
		}

		[Fact]
		public void ForceWritesReachTheDevicesForceWrites()
		{
			this._communicator.SetBoolBAreaForce(1, true);
			this._communicator.SetBoolsBAreaForce(2, new[] { true, true });

			// The record shows that the Force calls reach WriteBoolForce and WriteBoolsForce, not
			// the plain writes. MemoryDevice stores both in the B-area, so bits 1 to 3 all read
			// true.
			Assert.Equal(new[] { "WriteBoolForce 1", "WriteBoolsForce 2" }, this._device.Record);
			Assert.Equal(new[] { true, true, true }, this._communicator.GetBoolsBArea(1, 3).Result);
		}

		[Fact]
		public void ElementsReadBack()
		{
			Assert.Equal(ExecuteCode.OK, this._communicator.SetEles(3, new short[] { 5, 6, 7 }).Code);

			Assert.Equal(6, this._communicator.GetEle(4).Result);
			// Memory starts zeroed, so cells 2 and 6 on either side of the written run read 0.
			Assert.Equal(new short[] { 0, 5, 6, 7, 0 }, this._communicator.GetEles(2, 5).Result);
		}

		[Fact]
		public void TypedValuesReturnTheWordCountAndReadBack()
		{
			var written = this._communicator.SetData(0, true);
			var writtenByType = this._communicator.SetData(1, "abc", typeof(string));

			// SetData's value is the count of words written: one for a bool, and four for any
			// accepted text, which is padded with zero words.
			Assert.Equal((ExecuteCode.OK, 1), (written.Code, written.Result));
			Assert.Equal((ExecuteCode.OK, 4), (writtenByType.Code, writtenByType.Result));
			Assert.True(this._communicator.GetData<bool>(0).Result);
			Assert.Equal("abc", this._communicator.GetData(typeof(string), 1).Result);
		}

		[Fact]
		public void DynamicDataFillsItselfFromTheWordsAtTheAddress()
		{
			// Writes through the device directly, so only the communicator's read is exercised. -2
			// and 300 check that a negative word and a word above one byte survive the byte
			// stream.
			this._device.WriteArray(5, new short[] { 1, -2, 300 });
			var coordinate = new Coordinate();

			Assert.Equal(ExecuteCode.OK, this._communicator.GetData(5, coordinate).Code);
			Assert.Equal(new short[] { 1, -2, 300 }, new[] { coordinate.X, coordinate.Y, coordinate.Z });
		}

		[Fact]
		public void DisposeDisposesTheAccessor()
		{
			this._communicator.Dispose();

			Assert.True(this._device.Disposed);
		}

		[Fact]
		public void RefusedValueIsNotWritten()
		{
			var written = this._communicator.SetData(0, "too long");

			// "too long" has eight chars, over TextSerializer's four, so nothing is written, the
			// count is 0 and the four words stay zero.
			Assert.Equal((ExecuteCode.FormatNotSupported, 0), (written.Code, written.Result));
			Assert.Equal(new short[4], this._communicator.GetEles(0, 4).Result);
		}

		[Fact]
		public void WordsThatDoNotDeserializeGiveFormatUnsuitable()
		{
			// Word 0 becomes 2, which BoolSerializer rejects because it accepts only 0 or 1.
			// ShortCoordinate fails on its own because its stream runs short.
			this._device.WriteArray(0, new short[] { 2 });

			Assert.Equal(ExecuteCode.FormatUnsuitable, this._communicator.GetData<bool>(0).Code);
			Assert.Equal(ExecuteCode.FormatUnsuitable, this._communicator.GetData(typeof(bool), 0).Code);
			Assert.Equal(ExecuteCode.FormatUnsuitable, this._communicator.GetData(0, new ShortCoordinate()).Code);
		}

		/// <summary>
		/// Address 16 is past the 16-cell device. The range slice used in reads throws
		/// ArgumentOutOfRangeException and CopyTo in writes throws ArgumentException, and
		/// ThrowsAny&lt;ArgumentException&gt; accepts both.
		/// </summary>
		[Fact]
		public void AccessorExceptionsAreLoggedUnderTheMethodNameAndRethrown()
			=> AssertLoggedAndRethrown(this._logger,
				("GetEle", () => this._communicator.GetEle(16)),
				("SetData", () => this._communicator.SetData(16, true)),
				("GetData", () => this._communicator.GetData<bool>(16)),
				("GetData", () => this._communicator.GetData(typeof(bool), 16)),
				("GetData", () => this._communicator.GetData(16, new Coordinate())));

		/// <summary>
		/// Each call throws, and the logger's latest record holds that exception under the name.
		/// </summary>
		internal static void AssertLoggedAndRethrown(FakeLogger logger, params (string Name, Action Call)[] calls)
		{
			foreach (var (name, call) in calls)
			{
				var thrown = Assert.ThrowsAny<ArgumentException>(call);
				Assert.Equal(name, logger.LatestRecord.Message);
				// Same requires the logged exception to be the very instance thrown, so the
				// communicator must log and rethrow it rather than wrap it.
				Assert.Same(thrown, logger.LatestRecord.Exception);
			}
		}

		/// <summary>
		/// Claims fewer words than it reads, so its Deserialize runs short.
		/// </summary>
		private class ShortCoordinate
			: Coordinate
		{
			/// <summary>
			/// Only two words, four bytes, are read, so Deserialize reaches the end of the stream
			/// at Z and returns false.
			/// </summary>
			public override int BlockCount => 2;
		}
	}

	public class OlderDefaultNoInteractionCommunicatorTests
	{
		private readonly MemoryDevice _device = new MemoryDevice(8);
		private readonly FakeLogger<DefaultNoInteractionCommunicator<int, short>> _logger = new FakeLogger<DefaultNoInteractionCommunicator<int, short>>();
		private readonly DefaultNoInteractionCommunicator<int, short> _older;
		private readonly INoInteractionCommunicator<int> _communicator;

		public OlderDefaultNoInteractionCommunicatorTests()
		{
			this._older = new DefaultNoInteractionCommunicator<int, short>(this._device, new SerializationFactory(), this._logger);
			this._communicator = this._older;
		}

		[Fact]
		public void SignalElementAndTypedValueRoundTrip()
		{
			// Done is an alias of OK, just as SerializeFail and DeserializeFail are aliases of the
			// two failure codes.
			Assert.Equal(ExecuteCode.Done, this._communicator.SetBoolBArea(1, true).Code);
			Assert.True(this._communicator.GetBoolBArea(1).Result);
			Assert.True(this._device.ReadBool(1, false, useBArea: true).Result);

			var written = this._communicator.SetData(2, "hi");
			var element = this._older.GetEle(3);
			Assert.Equal((ExecuteCode.Done, 4), (written.Code, written.Result));
			// "hi" is padded to 'h', 'i', 0, 0 at words 2 to 5, so word 3 holds 'i'.
			Assert.Equal((ExecuteCode.Done, (short)'i'), (element.Code, element.Result));
			Assert.Equal("hi", this._communicator.GetData<string>(2).Result);
		}

		[Fact]
		public void RefusedValueAndUndeserializableWordsGiveSerializeAndDeserializeFail()
		{
			var written = this._communicator.SetData(0, "too long");
			this._device.WriteArray(4, new short[] { 2 });

			Assert.Equal((ExecuteCode.SerializeFail, 0), (written.Code, written.Result));
			Assert.Equal(new short[4], this._device.ReadArray(0, 4).Result);
			Assert.Equal(ExecuteCode.DeserializeFail, this._communicator.GetData<bool>(4).Code);
		}

		/// <summary>
		/// Address 8 is one past this 8-cell device.
		/// </summary>
		[Fact]
		public void AccessorExceptionsAreLoggedUnderTheMethodNameAndRethrown()
			=> DefaultNoInteractionCommunicatorTests.AssertLoggedAndRethrown(this._logger,
				("GetEle", () => this._older.GetEle(8)),
				("SetData", () => this._communicator.SetData(8, true)),
				("GetData", () => this._communicator.GetData<bool>(8)));
	}
}
