/*
 * Drives the Gpib driver against a scripted prober session on the static ResourceManager.Bus. Each
 * test raises status bytes on the prober and checks the command frames that were written, the
 * parsed wafer parameters, the log text and the files. Connect gives every test the same wiring: a
 * flow handler that bins every lit site to 1.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Common.IxvotorIO;
using GpibIO;
using NationalInstruments.Visa;
using Xunit;

// Gpib's session and the stand-in bus are static: the tests here run one after another.
public class GpibTests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets a prober with empty Frames,
    /// which lets the tests index frames from 0.
    /// </summary>
    private readonly MessageBasedSession prober = new MessageBasedSession();
    /// <summary>
    /// A unique temporary folder per test keeps the .log and Summary.txt assertions from reading
    /// files that other tests wrote.
    /// </summary>
    private readonly string logFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
    private int flows;

    public GpibTests()
    {
        // Both statics must be reset, or a session left over from an earlier test would break the
        // Assert.Null check for an empty bus.
        ResourceManager.Bus.Clear();
        Gpib.MbSession = null;
        // Fixed-width reply to G; the wafer-start test checks the field slicing against it, for
        // example the 20-character name and the five-digit index sizes.
        prober.Replies["G"] = Encoding.ASCII.GetBytes("WAFER-0001".PadRight(20) + "8" + "00090" + "05000" + "04500" + "075" + "10" + "Y" + "05" + "N" + "123" + "456"
            + new string(' ', 12) + "Y" + "1" + "01" + "4" + "\n");
        // The tests expect this site reply to give eight sites with only site 06 unlit, which
        // matches the summary "Sites:8 Lit:7".
        prober.Replies["O"] = new byte[] { 0x0F, 0x0B, 0x0D, 0x0A };
        // The tests expect this reply to be logged as x012,y0034, that is, three X digits and then
        // four Y digits.
        prober.Replies["A"] = Encoding.ASCII.GetBytes("0120034\n");
    }

    private Gpib Connect()
    {
        ResourceManager.Bus["GPIB0::1::INSTR"] = prober;
        // LogFolder is set before connecting, so every log this driver saves goes to the per-test
        // folder.
        var gpib = new Gpib { LogFolder = logFolder };
        gpib.FlowEvent += (sender, e) =>
        {
            flows++;
            gpib.SetBin(gpib.OnWafer.Where(site => site == 1).Select(site => 1).ToList(), 0);
        };
        gpib.ConnectIO();
        gpib.ConnectOnSever();
        return gpib;
    }

    private string Received(int index) => Encoding.ASCII.GetString(prober.Frames[index]);

    [Fact]
    public void Connect_opens_the_first_instrument_found_and_not_others()
    {
        var idle = new Gpib();
        // With an empty bus, connecting finds no instrument and leaves the static session null.
        idle.ConnectIO();
        idle.ConnectOnSever();
        Assert.Null(Gpib.MbSession);

        // A serial resource on the bus checks that only the GPIB instrument gets opened.
        ResourceManager.Bus["ASRL1::INSTR"] = new MessageBasedSession();
        Connect();
        Assert.Same(prober, Gpib.MbSession);
        Assert.Equal(3000, prober.TimeoutMilliseconds);
        Assert.True(prober.TerminationCharacterEnabled);
        Assert.Equal(0x0A, prober.TerminationCharacter);
    }

    [Fact]
    public void Wafer_start_reads_parameters_logs_sites_and_runs_the_flow()
    {
        var gpib = Connect();
        prober.RaiseServiceRequest((byte)'F');

        // Wafer start sends G, then O, then A, each ending in CR LF.
        Assert.Equal(new[] { "G\r\n", "O\r\n", "A\r\n" }, Enumerable.Range(0, 3).Select(Received));
        Assert.Equal("WAFER-0001".PadRight(20), gpib.waferParameter.Wafer_name);
        Assert.Equal("8", gpib.waferParameter.Wafer_Size);
        Assert.Equal("00090", gpib.waferParameter.Orientation_flat_direction);
        Assert.Equal("05000", gpib.waferParameter.X_index_size);
        Assert.Equal("04500", gpib.waferParameter.Y_index_size);
        Assert.Equal("456", gpib.waferParameter.Pre_set_Y);
        Assert.Equal("4", gpib.waferParameter.Multi_testing_Multiple_die);
        Assert.Contains("Site:00 1", gpib.logString);
        Assert.Contains("Site:06 0", gpib.logString);
        Assert.Contains("x012,y0034", gpib.logString);
        Assert.Equal(1, flows);
        Assert.Equal(IOstatus.Succeeded, gpib.iostatus);
    }

    [Fact]
    public void Next_wafer_pass_and_unload()
    {
        var gpib = Connect();
        prober.RaiseServiceRequest((byte)'G');
        Assert.Equal("O\r\n", Received(0));
        Assert.Equal("A\r\n", Received(1));
        Assert.Equal(1, flows);
        string log = gpib.logString;
        Assert.Contains("Site:07 1", log);
        Assert.Contains("x012,y0034", log);

        // Frame 2 is the bin frame sent by the flow handler, so the Q that answers status Y is
        // frame 3.
        prober.RaiseServiceRequest((byte)'Y');
        Assert.Equal("Q\r\n", Received(3));

        prober.RaiseServiceRequest((byte)'K');
        Assert.Equal("U\r\n", Received(4));
        Assert.Equal("", gpib.logString);
        // Status K must write U, then flush the whole buffer to the day's log file and empty
        // logString.
        Assert.Equal(log, File.ReadAllText(Directory.GetFiles(logFolder, "*.log").Single()));
        Assert.EndsWith("Sites:8 Lit:7" + Environment.NewLine, File.ReadAllText(Path.Combine(logFolder, "Summary.txt")));
    }

    [Fact]
    public void SetBin_sends_the_bin_frame()
    {
        var gpib = Connect();
        byte[] die(int low, int second = 0x40) => new byte[] { (byte)low, (byte)second, 0x40, 0x40, 0x40, 0x40, 0x40, 0x40 };

        // Mode 0: header 0x43 0x42, then eight bytes per die, where the first byte is 0x40 plus
        // the bin (bin 1 gives 0x41, bin 3 gives 0x43), then CR LF.
        gpib.SetBin(new List<int> { 1, 3, 1, 1 }, 0);
        Assert.Equal(new byte[] { 0x43, 0x42 }.Concat(die(0x41)).Concat(die(0x43)).Concat(die(0x41)).Concat(die(0x41))
            .Concat(new byte[] { 0x0D, 0x0A }), prober.Frames[0]);

        // Binary mode: bin b sets bit b; the fifth die starts a group of its own with its own header.
        gpib.SetBin(new List<int> { 2, 1, 1, 1, 5 }, 1);
        // Bin 5 sets 0x42 in the die's second byte while bin 2 sets 0x44 in its first, so here
        // each byte carries four bin bits above 0x40.
        Assert.Equal(new byte[] { 0x43, 0x41 }.Concat(die(0x44)).Concat(die(0x42)).Concat(die(0x42)).Concat(die(0x42))
            .Append((byte)0x41).Concat(die(0x40, 0x42)).Concat(new byte[] { 0x0D, 0x0A }), prober.Frames[1]);
    }

    [Fact]
    public void Send_writes_raw_bytes_and_Dispose_closes_the_session()
    {
        var idle = new Gpib();
        // Disposing a driver that never found an instrument must not throw.
        idle.Dispose();
        var gpib = Connect();
        gpib.Send(new byte[] { 0x54, 0x0D, 0x0A });
        Assert.Equal("T\r\n", Received(0));

        // A driver that found no instrument has no session of its own to close.
        idle.Dispose();
        gpib.Send(new byte[] { 0x54 });
        gpib.Dispose();
        // After Dispose the shared session is disposed, so a further Write throws
        // ObjectDisposedException.
        Assert.Throws<ObjectDisposedException>(() => gpib.Send(new byte[] { 0x54 }));
    }

    [Fact]
    public void Request_the_prober_does_not_answer_throws_and_resets_the_status()
    {
        var gpib = Connect();
        prober.Replies.Remove("O");
        // Without an O reply the read waits out the 3000 ms timeout. Assert.Throws matches the
        // exact type, so Gpib has to raise a plain Exception, and it must still restore Succeeded
        // and skip the flow.
        Assert.Throws<Exception>(() => prober.RaiseServiceRequest((byte)'G'));
        Assert.Equal(IOstatus.Succeeded, gpib.iostatus);
        Assert.Equal(0, flows);
    }
}
