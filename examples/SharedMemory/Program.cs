// The library's example: one image of each layout, written through one instance and read back
// through a second one opened by name, the instance lists, and the error for a missing name.
using RENSAVIK.IndustrialConnector.ShM;

var rfName = args.Length > 0 ? args[0] : "ExampleRF";
var y200Name = args.Length > 1 ? args[1] : "EXAMPLEY200";

Show(rfName, ShMType.RFShM, 16);
Show(y200Name, ShMType.Y200, 1024);

static void Show(string name, ShMType type, int size)
{
    using var creator = SharedMemory.Create(name, size, type);
    byte[] written = { 1, 2, 3, 4, 0xA5 };
    creator.Write(written, 4);
    using var reader = SharedMemory.OpenExisting(name, type, AccessMode.ReadOnly);
    var read = new byte[written.Length];
    reader.Read(read, 4);
    Console.WriteLine($"{type} '{name}' size {reader.Size}: wrote {Convert.ToHexString(written)}, read {Convert.ToHexString(read)}");
    Console.WriteLine($"{type} instances: {string.Join(", ", SharedMemory.EnumerateInstances(type))}");
}

try
{
    SharedMemory.OpenExisting(rfName + "Missing");
}
catch (ShMNotFoundException e)
{
    Console.WriteLine($"{e.GetType().Name}: {e.Message}");
}
