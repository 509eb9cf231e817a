// The caller's part: a device, serializers and a logger handed to both communicators, each job
// called once and its result printed.
using System;
using System.Linq;

using Garretor.Comms;
using Garretor.Comms.Communicators;
using Garretor.Comms.Stubs;

using Microsoft.Extensions.Logging;

using var loggerFactory = LoggerFactory.Create(builder => builder.AddConsole());
// Each of the device's three arrays (words, B-area bits, other bits) has 16 cells, so every
// address used below must stay within 0 to 15.
var device = new MemoryDevice(16);
var serializers = new SerializationFactory();

var communicator = new DefaultNoInteractionCommunicator<int, short, object>(
	device, serializers, loggerFactory.CreateLogger<DefaultNoInteractionCommunicator<int, short, object>>());
ShowCode("SetBoolBArea(0, true)", communicator.SetBoolBArea(0, true));
Show("GetBoolBArea(0)", communicator.GetBoolBArea(0));
// Writes B-area bits 1 to 3. MemoryDevice stores force writes in the same B-area array, so the
// seven-bit read from 0 gives True, True, False, True, True, False, True.
ShowCode("SetBoolsBArea(1, [true, false, true])", communicator.SetBoolsBArea(1, new[] { true, false, true }));
ShowCode("SetBoolBAreaForce(4, true)", communicator.SetBoolBAreaForce(4, true));
ShowCode("SetBoolsBAreaForce(5, [false, true])", communicator.SetBoolsBAreaForce(5, new[] { false, true }));
Show("GetBoolsBArea(0, 7)", communicator.GetBoolsBArea(0, 7));

// Words 0 to 2 become 7, 8, 9, so GetEle(1) gives 8 and the Coordinate read below fills X, Y, Z
// with 7, 8, 9.
ShowCode("SetEles(0, [7, 8, 9])", communicator.SetEles(0, new ArraySegment<short>(new short[] { 7, 8, 9 })));
Show("GetEle(1)", communicator.GetEle(1));
Show("GetEles(0, 3)", communicator.GetEles(0, 3));

Show("SetData(3, true)", communicator.SetData(3, true));
Show("GetData<bool>(3)", communicator.GetData<bool>(3));
// "abc" takes words 4 to 7, with the last word a zero pad. "too long" has eight chars, more than
// four, so it is refused with FormatNotSupported and the words keep "abc".
Show("SetData(4, \"abc\", typeof(string))", communicator.SetData(4, "abc", typeof(string)));
Show("GetData(typeof(string), 4)", communicator.GetData(typeof(string), 4));
Show("SetData(4, \"too long\")", communicator.SetData(4, "too long"));

var coordinate = new Coordinate();
ShowCode("GetData(0, coordinate)", communicator.GetData(0, coordinate));
Console.WriteLine($"  coordinate: {coordinate.X}, {coordinate.Y}, {coordinate.Z}");

// Uses the same device, so it sees the words written above: GetEle(2) gives 9, and "hi" fills
// words 8 to 11.
var older = new DefaultNoInteractionCommunicator<int, short>(
	device, serializers, loggerFactory.CreateLogger<DefaultNoInteractionCommunicator<int, short>>());
INoInteractionCommunicator<int> olderCommunicator = older;
ShowCode("older SetBoolBArea(8, true)", olderCommunicator.SetBoolBArea(8, true));
Show("older GetBoolBArea(8)", olderCommunicator.GetBoolBArea(8));
Show("older GetEle(2)", older.GetEle(2));
Show("older SetData(8, \"hi\")", olderCommunicator.SetData(8, "hi"));
Show("older GetData<string>(8)", olderCommunicator.GetData<string>(8));
Console.WriteLine($"access record: {string.Join("; ", device.Record)}");

// Both communicators own the one device: disposing either releases it.
communicator.Dispose();
Console.WriteLine($"Dispose: device disposed {device.Disposed}");

static void ShowCode(string job, ExecuteResult result)
	=> Console.WriteLine($"{job}: {result.Code}");

// Array results are joined element by element, because an array's own ToString gives only its type
// name.
static void Show<T>(string job, ExecuteResult<T> result)
	=> Console.WriteLine($"{job}: {result.Code} {(result.Result is Array array ? string.Join(", ", array.Cast<object>()) : result.Result)}");
