/*
 * Tests the Android tool helpers and a set of extension methods. These cover device orientation,
 * language and device id, process exit, and decompression by the native HTTP handler. They also
 * cover input filters, string helpers, and reflection helpers that list interface properties, fill
 * an object graph or trim strings. Tests that change the device configuration or the current
 * culture restore it in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Android.Content.Res;
using Android.Text;
using Android.Widget;
using iMobCore.DependencyServices;
using iMobCore.Droid.DependencyServices;
using Xunit;

namespace iMobServiceEasy.Tests
{
    public class ToolsTests
    {
        readonly IDS_Tools tools = new DS_Tools();

        public ToolsTests()
        {
            // xUnit builds the class again for each test, so the app is started before every test.
            Launcher.Program.Start();
        }

        [Fact]
        public void Orientation_follows_the_device_configuration()
        {
            var configuration = Resources.System.Configuration;
            try
            {
                configuration.Orientation = Orientation.Landscape;
                Assert.Equal(eDeviceOrientations.Landscape, tools.Orientation);
                configuration.Orientation = Orientation.Portrait;
                Assert.Equal(eDeviceOrientations.Portrait, tools.Orientation);
            }
            finally
            {
                configuration.Orientation = Orientation.Portrait;
            }
        }

        [Fact]
        public void GetTwoLetterISOLanguageName_follows_the_current_culture()
        {
            var culture = CultureInfo.CurrentCulture;
            try
            {
                CultureInfo.CurrentCulture = new CultureInfo("fr-FR");
                Assert.Equal("fr", tools.GetTwoLetterISOLanguageName());
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void GetUUID_gives_the_device_android_id()
        {
            var id = tools.GetUUID();

            // The id must be 16 lowercase hex digits and the same on each call.
            Assert.Matches("^[0-9a-f]{16}$", id);
            Assert.Equal(id, tools.GetUUID());
        }

        [Fact]
        public void ExitApplication_kills_the_process()
        {
            // Runs this test assembly again as a child process with "exit", so Program.Main calls
            // ExitApplication there. DOTNET_HOST_PATH, when set, names the host that runs the
            // tests; otherwise dotnet is taken from the PATH.
            var start = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet");
            start.ArgumentList.Add(typeof(Program).Assembly.Location);
            start.ArgumentList.Add("exit");

            using (var child = Process.Start(start))
            {
                child.WaitForExit();
                // On Unix, .NET reports a process killed by a signal as 128 plus the signal
                // number, and 9 is SIGKILL.
                Assert.Equal(128 + 9, child.ExitCode);
            }
        }

        [Fact]
        public async Task The_native_handler_decompresses_gzip_and_deflate()
        {
            // Port 0 lets the system choose a free port, which is read back when the address is
            // built.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var server = Task.Run(async () =>
            {
                // Two connections, one for each encoding, in the order the client sends them.
                for (int i = 0; i < 2; i++)
                {
                    using (var connection = await listener.AcceptTcpClientAsync())
                    {
                        var stream = connection.GetStream();
                        var reader = new StreamReader(stream);
                        // The path in the request line chooses the encoding. The headers are read
                        // up to the blank line and then ignored.
                        var gzip = reader.ReadLine().Contains("/gzip");
                        while (reader.ReadLine().Length > 0) { }
                        var body = new MemoryStream();
                        // HTTP deflate bodies are zlib-wrapped, hence ZLibStream. leaveOpen keeps
                        // body usable once disposing the compressor has flushed it.
                        using (Stream compressor = gzip ? new GZipStream(body, CompressionLevel.Optimal, true) : new ZLibStream(body, CompressionLevel.Optimal, true))
                            compressor.Write(Encoding.UTF8.GetBytes("plain text"));
                        // Content-Length is the compressed size. The body is sent compressed
                        // whatever the request asked for, so the text only comes back plain if the
                        // handler decompresses it.
                        var head = "HTTP/1.1 200 OK\r\nContent-Encoding: " + (gzip ? "gzip" : "deflate") + "\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n";
                        stream.Write(Encoding.ASCII.GetBytes(head));
                        stream.Write(body.ToArray());
                    }
                }
            });
            var address = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;

            using (var client = new HttpClient(new DS_NativeHttpMessageHandlerProvider().Get()))
            {
                Assert.Equal("plain text", await client.GetStringAsync(address + "/gzip"));
                Assert.Equal("plain text", await client.GetStringAsync(address + "/deflate"));
            }
            await server;
            listener.Stop();
        }

        /// <summary>
        /// Only the identity of each filter matters: the test checks that the same instances come
        /// back in order.
        /// </summary>
        class Filter : IInputFilter
        {
        }

        [Fact]
        public void AddFilter_appends_to_the_filters()
        {
            var view = new TextView(null);
            var first = new Filter();
            var second = new Filter();
            view.SetFilters(new IInputFilter[] { first });

            view.AddFilter(second);

            Assert.Equal(new IInputFilter[] { first, second }, view.GetFilters());
        }

        [Fact]
        public void ToFormat_and_GetBytesUTF8()
        {
            Assert.Equal("a-b", "{0}-{1}".ToFormat("a", "b"));
            // é is two bytes in UTF-8, so three bytes are expected for two characters.
            Assert.Equal(new byte[] { 0x61, 0xC3, 0xA9 }, "aé".GetBytesUTF8());
        }

        public interface IBase { string A { get; } }
        public interface ILeft : IBase { string B { get; } }
        public interface IRight : IBase { string C { get; } }
        /// <summary>
        /// IChild reaches IBase through both ILeft and IRight, so A must still be listed only once.
        /// </summary>
        public interface IChild : ILeft, IRight { string D { get; } }

        [Fact]
        public void GetAllProperties_lists_inherited_interface_properties_once_base_first()
        {
            var names = typeof(IChild).GetAllProperties().Select(p => p.Name).ToArray();

            // The sorted comparison checks the set of names. First and Last check that the base
            // property comes first and the type's own property last; the order of B and C is not
            // fixed.
            Assert.Equal(new[] { "A", "B", "C", "D" }, names.OrderBy(n => n));
            Assert.Equal("A", names.First());
            Assert.Equal("D", names.Last());
        }

        public class Child
        {
            public string Label { get; set; }
        }

        public class Sample
        {
            public string Name { get; set; }
            public string Other { get; set; }
            public int Count { get; set; }
            public short Small { get; set; }
            public decimal Price { get; set; }
            public DateTime Date { get; set; }
            public Child Child { get; set; }
            public List<Child> Children { get; set; }
            public Child[] Items { get; set; }
            public Child Fixed { get; }
        }

        [Fact]
        public void SetRandomValues_fills_the_object_graph()
        {
            var sample = new Sample();

            sample.SetRandomValues();

            // The suffix counts across the string properties of one object. A nested object starts
            // again at 0, as Label_0 shows for the child and each array item.
            Assert.Equal("Name_0", sample.Name);
            Assert.Equal("Other_1", sample.Other);
            Assert.InRange(sample.Count, 0, 9999);
            Assert.InRange(sample.Small, (short)0, (short)9999);
            Assert.InRange(sample.Price, 0m, 9999.99m);
            // Dates are expected to be two days after today.
            Assert.Equal(DateTime.Today.AddDays(2), sample.Date.Date);
            Assert.Equal("Label_0", sample.Child.Label);
            // A list is left empty, but an array gets between 2 and 9 filled items.
            Assert.Empty(sample.Children);
            Assert.InRange(sample.Items.Length, 2, 9);
            Assert.All(sample.Items, item => Assert.Equal("Label_0", item.Label));
            // A property with only a getter is not set.
            Assert.Null(sample.Fixed);
        }

        [Fact]
        public void TrimEndValues_trims_through_lists_and_arrays_and_skips_nulls()
        {
            // Trailing spaces and tabs go. Null entries in the list and the array are skipped, and
            // the empty Sample checks that null strings stay null.
            var sample = new Sample { Name = "name  ", Children = new List<Child> { new Child { Label = "child " }, null }, Items = new[] { new Child { Label = "item\t" }, null } };
            var empty = new Sample();

            new List<Sample> { sample, empty }.TrimEndValues();

            Assert.Equal("name", sample.Name);
            Assert.Equal("child", sample.Children[0].Label);
            Assert.Equal("item", sample.Items[0].Label);
            Assert.Null(empty.Name);
        }
    }
}
