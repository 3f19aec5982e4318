using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Barter.Services;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Barter.Tests
{
    static class Build
    {
        static readonly DirectoryInfo Output = new DirectoryInfo(AppContext.BaseDirectory);

        public static string Root { get; } = FindRoot(Output);

        static string FindRoot(DirectoryInfo folder) =>
            File.Exists(Path.Combine(folder.FullName, "Barter.sln")) ? folder.FullName : FindRoot(folder.Parent);

        // The built program of a project, in the configuration that these tests were built in.
        public static string Program(string project, string assembly) =>
            Path.Combine(Root, project, "bin", Output.Parent.Name, Output.Name, assembly);

        public static string NewFolder()
        {
            var folder = Path.Combine(Path.GetTempPath(), "barter-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }
    }

    /// <summary>The server stand-in, started as the README says, on a free loopback port.</summary>
    public sealed class Server : IDisposable
    {
        public const string Montreal = "45.5017,-73.5673";

        readonly Process process;
        readonly HttpClient http;

        public Server()
        {
            var folder = Build.NewFolder();
            Outbox = Path.Combine(folder, "outbox");
            Images = Path.Combine(folder, "images");
            Certificate = Path.Combine(folder, "cert.pem");
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Address = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, WorkingDirectory = folder };
            foreach (var argument in new[] { Build.Program("stubs/Server", "Barter.Server.dll"), "--urls", Address, "--images", Images, "--outbox", Outbox, "--cert", Certificate })
                start.ArgumentList.Add(argument);
            process = Process.Start(start);
            process.StandardOutput.BaseStream.CopyToAsync(Stream.Null);
            http = new HttpClient { BaseAddress = new Uri(Address) };
            for (var tries = 0; ; tries++)
            {
                try
                {
                    http.GetAsync("/user/read.php?email=").Result.EnsureSuccessStatusCode();
                    return;
                }
                catch (AggregateException) when (tries < 100)
                {
                    Thread.Sleep(100);
                }
            }
        }

        public string Address { get; }
        public string Outbox { get; }
        public string Images { get; }
        public string Certificate { get; }

        public JObject Get(string pathAndQuery) => JObject.Parse(http.GetStringAsync(pathAndQuery).Result);

        public JObject Post(string path, object body)
        {
            var response = http.PostAsync(path, new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json")).Result;
            return JObject.Parse(response.EnsureSuccessStatusCode().Content.ReadAsStringAsync().Result);
        }

        public JObject User(string email) => (JObject)Get("/user/read.php?email=" + Uri.EscapeDataString(email))["User"];

        public JArray Items(int userId) => (JArray)Get("/item/read.php?user_id=" + userId)["Items"];

        // Stores a user directly, with the salted hash that the app makes; returns its id.
        public int AddUser(string email, string password, string position = Montreal, bool pro = false, double distance = 50)
        {
            var hash = new SaltedHash(password);
            var at = position.Split(',');
            Post("/user/create.php", new Dictionary<string, string>
            {
                ["email"] = email, ["hashcode"] = hash.Hashcode, ["salt"] = hash.Salt, ["distance"] = distance.ToString(),
                ["latitude"] = at[0], ["longitude"] = at[1], ["pro"] = pro ? "1" : "0"
            });
            return (int)User(email)["Id"];
        }

        public int AddItem(int userId, string title, double price, DateTime? created = null) =>
            (int)Post("/item/create.php", new Dictionary<string, string>
            {
                ["user_id"] = userId.ToString(), ["title"] = title, ["description"] = title + " in good shape",
                ["price"] = price.ToString(), ["url"] = "", ["creation_date"] = (created ?? DateTime.Now).ToString("yyyy-MM-dd")
            })["ItemId"];

        public void Upload(int itemId, byte[] picture) =>
            http.PostAsync($"/file/upload.php?item_id={itemId}&format=jpg", new ByteArrayContent(picture)).Result.EnsureSuccessStatusCode();

        public string[] Mails() =>
            Directory.Exists(Outbox) ? Directory.GetFiles(Outbox).OrderBy(f => f).Select(File.ReadAllText).ToArray() : new string[0];

        // The code or temporary password in the last mail.
        public string LastCode() => Regex.Match(Mails().Last(), "<b>([0-9a-f-]{36})</b>").Groups[1].Value;

        public void Stop()
        {
            if (!process.HasExited)
                process.Kill();
            process.WaitForExit();
        }

        public void Dispose() => Stop();
    }

    /// <summary>The app, started from MainActivity on the Android stand-in, driven through its screen.</summary>
    public sealed class Phone : IDisposable
    {
        readonly Process process;

        public Phone(Server server, string position = Server.Montreal, string home = null, string language = null)
        {
            Home = home ?? Build.NewFolder();
            var start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, StandardInputEncoding = new UTF8Encoding(false) };
            start.ArgumentList.Add(Build.Program("src/Droid", "Barter.Droid.dll"));
            foreach (var name in new[] { "http_proxy", "HTTP_PROXY", "https_proxy", "all_proxy", "ALL_PROXY", "no_proxy", "NO_PROXY", "BARTER_POSITION" })
                start.Environment.Remove(name);
            start.Environment["HTTPS_PROXY"] = server.Address;
            start.Environment["SSL_CERT_FILE"] = server.Certificate;
            if (language != null)
            {
                start.Environment.Remove("LC_ALL");
                start.Environment.Remove("LC_MESSAGES");
                start.Environment.Remove("DOTNET_SYSTEM_GLOBALIZATION_INVARIANT");
                start.Environment["LANG"] = language;
            }
            start.Environment["XDG_DATA_HOME"] = Home;
            if (position != null)
                start.Environment["BARTER_POSITION"] = position;
            process = Process.Start(start);
            Screen = Read();
        }

        // Where the app keeps its settings; a later phone with the same home is the app started again.
        public string Home { get; }

        // What the phone showed since the last command: toasts, alerts and the screen.
        public string Screen { get; private set; }

        public string Do(string command)
        {
            process.StandardInput.WriteLine(command);
            return Screen = Read();
        }

        public string Do(params string[] commands)
        {
            foreach (var command in commands)
                Do(command);
            return Screen;
        }

        string Read()
        {
            var output = new StringBuilder();
            var reading = Task.Run(() =>
            {
                var buffer = new char[1];
                while (process.StandardOutput.Read(buffer, 0, 1) > 0)
                {
                    output.Append(buffer[0]);
                    if (output.Length >= 3 && output.ToString(output.Length - 3, 3) == "\n> ")
                        return;
                }
            });
            if (!reading.Wait(TimeSpan.FromSeconds(90)))
                throw new TimeoutException(output.ToString());
            return output.ToString();
        }

        // A new phone, signed in with the password "password1" and on the tab given.
        public static Phone SignedIn(Server server, string email, string tab, string position = Server.Montreal)
        {
            var phone = new Phone(server, position);
            phone.SignIn(email, "password1");
            phone.Do("tab " + tab);
            return phone;
        }

        // Signs in with the address and password, as a person does on the Sign in tab.
        public string SignIn(string email, string password) =>
            Do("tab Sign in", "type Email " + email, "type Password " + password, "tap Sign in");

        public void Dispose()
        {
            process.StandardInput.WriteLine("quit");
            if (!process.WaitForExit(10000))
                process.Kill();
        }
    }
}
