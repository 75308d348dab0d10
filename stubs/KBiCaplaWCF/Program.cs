// Stand-in of the back-end service: a plain ServiceHost of IKBiCaplaWCF that answers each call
// from its own input, or from what an earlier call stored, so that KBiCapla's code can run.
using System;
using System.Linq;
using System.ServiceModel;

namespace KBiCaplaWCF
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            ServiceHost host = Open(int.Parse(args[0]));
            Console.WriteLine("Listening on " + host.BaseAddresses[0] + "; enter a line to stop.");
            Console.ReadLine();
            host.Close();
            return 0;
        }

        /// <summary>Serves IKBiCaplaWCF at net.tcp://localhost:port/IKBiCaplaWCF.</summary>
        public static ServiceHost Open(int port)
        {
            var host = new ServiceHost(typeof(KBiCaplaService), new Uri("net.tcp://localhost:" + port + "/IKBiCaplaWCF"));
            host.AddServiceEndpoint(typeof(KBiCaplaBD.ServiceReference.IKBiCaplaWCF), new NetTcpBinding(SecurityMode.None), "");
            host.Open();
            return host;
        }

        /// <summary>Writes one console line: the operation and its input.</summary>
        public static void Log(string operation, params object[] input)
        {
            Console.WriteLine(operation + "(" + string.Join(", ", input.Select(Describe)) + ")");
        }

        static string Describe(object value)
        {
            if (value is null) return "null";
            if (value is string text) return "\"" + text + "\"";
            if (value is byte[] bytes) return "byte[" + bytes.Length + "]";
            if (value is object[] items) return "{" + string.Join(", ", items.Select(Describe)) + "}";
            return value.ToString();
        }
    }
}
