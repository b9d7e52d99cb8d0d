// Does the wafer test program's part: loads a driver, subscribes its flow, connects and, for the
// real driver, lets the prober stand-in raise the service requests of one wafer.
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Common.IxvotorIO;
using GpibIO;
using NationalInstruments.Visa;

int flows = 0;
EventHandler testFlow = (sender, e) =>
{
    var driver = (EquipmentIO)sender;
    // One bin per lit site: every third die fails to bin 3.
    var bins = driver.OnWafer.Where(site => site == 1).Select((site, i) => i % 3 == 2 ? 3 : 1).ToList();
    driver.SetBin(bins, 0);
    flows++;
};

if (args.Length > 0 && args[0] == "simulate")
{
    var simulator = new SimulateGPIB();
    simulator.FlowEvent += testFlow;
    simulator.ConnectIO();
    Console.WriteLine("Sites: " + string.Join(" ", simulator.OnWafer) + ", status " + simulator.iostatus);
    simulator.ConnectOnSever();
    Console.WriteLine("Waiting for the simulated run (about 80 s)...");
    while (flows < 100)
    {
        Thread.Sleep(100);
    }
    simulator.DisConnectIO();
    Console.WriteLine("Flows run: " + flows + ", status " + simulator.iostatus);
    return;
}

var prober = new MessageBasedSession();
// Wafer parameter line: name, size, flat, X and Y index, overdrive, edge, fail mode, count, skip, preset X and Y, multi testing.
prober.Replies["G"] = Encoding.ASCII.GetBytes("WAFER-0001".PadRight(20) + "8" + "00090" + "05000" + "04500" + "075" + "10" + "Y" + "05" + "N" + "123" + "456"
    + new string(' ', 12) + "Y" + "1" + "01" + "4" + "\n");
prober.Replies["O"] = new byte[] { 0x0F, 0x0B, 0x0D, 0x0A };
prober.Replies["A"] = Encoding.ASCII.GetBytes("0120034\n");
ResourceManager.Bus["GPIB0::1::INSTR"] = prober;

var gpib = new Gpib();
gpib.FlowEvent += testFlow;
gpib.ConnectIO();
gpib.ConnectOnSever();
foreach (char request in "FYGK")
{
    int sent = prober.Frames.Count;
    prober.RaiseServiceRequest((byte)request);
    Console.WriteLine("Request '" + request + "', the prober received:");
    foreach (var frame in prober.Frames.Skip(sent))
    {
        Console.WriteLine("  " + BitConverter.ToString(frame));
    }
    if (request == 'F')
    {
        var p = gpib.waferParameter;
        Console.WriteLine("  wafer " + p.Wafer_name.Trim() + ", size " + p.Wafer_Size + ", flat " + p.Orientation_flat_direction
            + ", index " + p.X_index_size + " x " + p.Y_index_size + ", multi " + p.Multi_testing_Y_or_N + p.Multi_testing_Mode + p.Multi_testing_Location + p.Multi_testing_Multiple_die);
    }
}
foreach (var file in Directory.GetFiles(gpib.LogFolder))
{
    Console.WriteLine("== " + file);
    Console.Write(File.ReadAllText(file));
}
gpib.Dispose();
