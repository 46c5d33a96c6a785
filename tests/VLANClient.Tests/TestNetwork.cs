using System;
using System.Diagnostics;
using Tamir.IPLib;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VLANClient.Tests
{
    /// <summary>
    /// tests/run.sh 建立的测试网络：本机的 vlan0 接着命名空间 vlantest 里的 vlan1（10.77.0.1，运行 dnsmasq）
    /// </summary>
    public class TestNetwork : IDisposable
    {
        /// <summary>
        /// The collection fixture is created once, so capture on vlan0 runs once for all tests in
        /// the collection.
        /// </summary>
        public TestNetwork()
        {
            Ethernet.Instance.NetworkDevice = new NetworkDevice("vlan0");
            Ethernet.Instance.Start();
        }

        public void Dispose()
        {
            Ethernet.Instance.Stop();
        }

        /// <summary>
        /// 在命名空间 vlantest 里运行命令，返回输出和退出码
        /// </summary>
        public static string Run(string command, out int exitCode)
        {
            var process = Process.Start(new ProcessStartInfo("ip", "netns exec vlantest " + command)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            // Output is read to the end before WaitForExit so a full pipe cannot stall the child.
            // Only stdout is captured.
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            exitCode = process.ExitCode;
            return output;
        }
    }

    /// <summary>
    /// Tests under this name share one TestNetwork and, with parallelization off, never run at
    /// once.
    /// </summary>
    [CollectionDefinition("测试网络")]
    public class TestNetworkCollection : ICollectionFixture<TestNetwork>
    {
    }
}
