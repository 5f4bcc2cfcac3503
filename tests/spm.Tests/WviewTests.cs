/*
 * Starts spm wview as an HTTP server on a free loopback port and waits for its ready prompt.
 * Requests go out over raw TCP. The tests check the JSON geometry of a box minus a cylinder with
 * and without CSG, the served client page, rejection of a path outside the web client, and
 * escaping of the request path. The server is stopped by a line on stdin. A second test checks the
 * report when the port is already taken.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;

namespace spm.Tests;

/// <summary>J10: spm wview - сервер геометрии и веб-клиента</summary>
public class WviewTests
{
    // коробка 100x50x20 (x 0..100, y -25..25, z -10..10) минус цилиндр д=20, повёрнутый вдоль Y и сдвинутый на x=50
    private const string Model = "+объект; код=model; тип=0; имя=Модель;\n" +
        "+элементы; элемент=P; код=paral; о1=100; о2=50; о3=20;\n элемент=C; код=cilindr; тело=-; д=20; в=120;\n" +
        "+положение; связь=P-C; x=50; uz=90;\n";

    [Theory]
    [InlineData("stereo")]
    [InlineData("nocsg")]
    public void Wview_ServesGeometryAndClient(string option)
    {
        using var r = new SpmRunner();
        r.Write("model.spm", Model);
        r.Run("trn", "model.spm");
        // Port 0 makes the system pick a free port, which is released for the server right before
        // it starts.
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        string url = $"http://localhost:{port}/";
        using var p = r.Start("wview", option, url);
        try
        {
            // The line containing ENTER means the server is listening.
            while (!p.StandardOutput.ReadLine().Contains("ENTER")) { }
            // The remaining output is drained so the server never blocks on a full pipe.
            _ = p.StandardOutput.ReadToEndAsync();

            var d = JsonDocument.Parse(Get(port, "/getgeometry")).RootElement;
            var items = d.GetProperty("Items");
            Assert.Equal(option == "stereo", d.GetProperty("doStereo").GetBoolean());
            Assert.Equal(option != "nocsg", d.GetProperty("doCSG").GetBoolean());
            // Without CSG, the cylinder comes back as a separate item marked subtract.
            if (option == "nocsg")
            {
                Assert.Equal(2, items.GetArrayLength());
                Assert.Equal("subtract", items[1].GetProperty("Operation").GetString());
            }
            else
            {
                Assert.Equal(1, items.GetArrayLength());
                // Each face becomes its list of points, with the Y part of the normal.
                var polys = items[0].GetProperty("Polygons").EnumerateArray()
                    .Select(x => x.GetProperty("FacePoints").EnumerateArray().Select(v => (X: v.GetProperty("PointX").GetDouble(),
                        Y: v.GetProperty("PointY").GetDouble(), Z: v.GetProperty("PointZ").GetDouble(), NY: v.GetProperty("NormalY").GetDouble())).ToList()).ToList();
                var all = polys.SelectMany(x => x).ToList();
                // часть цилиндра вне коробки (y > 25) ушла
                Assert.Equal(25, all.Max(v => v.Y), 3);
                Assert.Equal(-25, all.Min(v => v.Y), 3);
                // дно отверстия: грань в y = 0 смотрит в +Y, лежит в круге x 40..60
                var bottom = polys.Single(f => f.All(v => Math.Abs(v.Y) < 1e-3) && f[0].NY > 0.99);
                // The hole's radius is 10 (д=20) around x=50, z=0. The range allows for the
                // polygonal approximation.
                Assert.All(bottom, v => Assert.InRange(Math.Sqrt((v.X - 50) * (v.X - 50) + v.Z * v.Z), 9.9, 10.01));
                // вход отверстия на грани y = 25
                Assert.Contains(all, v => Math.Abs(v.X - 60) < 1e-3 && Math.Abs(v.Y - 25) < 1e-3 && Math.Abs(v.Z) < 1e-3);
            }

            // The page fetches geometry from the URL given on the command line.
            Assert.Contains($"fetch(\"{url}getgeometry\")", Get(port, "/view.html"));
            // файл вне webclient не отдаётся
            Assert.Contains("Статистика", Get(port, "/../spm.dll"));
            // путь запроса выводится в ответ как текст, а не разметка
            Assert.Contains("Ваш запрос, \"/&lt;b&gt;x&lt;/b&gt;\"", Get(port, "/<b>x</b>"));

            // An empty line on stdin stops the server.
            p.StandardInput.WriteLine();
            Assert.True(p.WaitForExit(10000));
        }
        finally
        {
            // Kills the server if it did not exit, so no process outlives the test.
            if (!p.HasExited) p.Kill();
        }
    }

    [Fact]
    public void Wview_BusyPortReported()
    {
        using var r = new SpmRunner();
        r.Write("model.spm", Model);
        r.Run("trn", "model.spm");
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        try
        {
            // The listener still holds the port, so the server cannot bind to it.
            string output = r.Run("wview", $"http://localhost:{((IPEndPoint)l.LocalEndpoint).Port}/");
            Assert.Contains("Сервер не запущен", output);
            Assert.DoesNotContain("Сервер доступен", output);
        }
        finally
        {
            l.Stop();
        }
    }

    /// <summary>Тело ответа на запрос GET с путём как есть (без нормализации "..")</summary>
    private static string Get(int port, string path)
    {
        // A raw socket is used because a normal HTTP client would resolve ".." and escape '<'
        // before sending.
        using var c = new TcpClient("localhost", port);
        var s = c.GetStream();
        // Connection: close makes the server close the stream, so CopyTo ends.
        s.Write(Encoding.ASCII.GetBytes($"GET {path} HTTP/1.1\r\nHost: localhost:{port}\r\nConnection: close\r\n\r\n"));
        using var m = new MemoryStream();
        s.CopyTo(m);
        string text = Encoding.UTF8.GetString(m.ToArray());
        // The body is everything after the first blank line.
        return text[(text.IndexOf("\r\n\r\n") + 4)..];
    }
}
