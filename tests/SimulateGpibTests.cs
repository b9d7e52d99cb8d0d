/*
 * Runs SimulateGPIB end to end: connect with 16 lit sites, start the run, wait for 100 flows, then
 * disconnect.
 */
using System.Linq;
using System.Threading;
using Common.IxvotorIO;
using GpibIO;
using Xunit;

public class SimulateGpibTests
{
    [Fact]
    public void Simulated_run_logs_16_sites_runs_the_flow_100_times_and_closes()
    {
        var simulator = new SimulateGPIB();
        int flows = 0;
        simulator.FlowEvent += (sender, e) =>
        {
            simulator.SetBin(simulator.OnWafer.Select(site => 1).ToList(), 0);
            // The flows run off the test thread after ConnectOnSever returns, hence Interlocked
            // here and Volatile.Read below.
            Interlocked.Increment(ref flows);
        };

        simulator.ConnectIO();
        Assert.Equal(16, simulator.OnWafer.Count(site => site == 1));
        Assert.Equal(IOstatus.Communicationing, simulator.iostatus);

        simulator.ConnectOnSever();
        Assert.Equal(0, flows);
        Assert.True(SpinWait.SpinUntil(() => Volatile.Read(ref flows) == 100, 120000));
        // The extra second confirms that no 101st flow arrives.
        Thread.Sleep(1000);
        Assert.Equal(100, flows);

        simulator.DisConnectIO();
        Assert.Equal(IOstatus.Succeeded, simulator.iostatus);
    }
}
