// In-process scene for the scene's own jobs and the rules: the game keeps static state, so these
// tests run one at a time in one collection, each on a freshly loaded scene with its own data folder.
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using UnityEngine;
using Xunit;

[CollectionDefinition("scene", DisableParallelization = true)]
public class SceneCollection { }

public abstract class InScene : IDisposable
{
    const BindingFlags All = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;
    static readonly TextWriter console = Console.Out;
    protected readonly StringWriter Out = new StringWriter();

    protected InScene()
    {
        Promo.Start();
        Promo.List = null;
        Console.SetOut(Out);
        Application.persistentDataPath = Player.NewData();
        Set(typeof(Settings).Assembly.GetType("Saves"), "table", new Hashtable());
        Set(typeof(PlayerPrefs), "values", null);
        Settings.coinsTutorialInProgress = false;
        Time.timeScale = 1f;
        UnityEngine.Random.seed = 7;
        Engine.Load(Scene.Build);
        Frames(1);
    }

    public void Dispose() { Console.SetOut(console); }

    protected static void Frames(int n)
    {
        for (int i = 0; i < n; i++) Engine.Frame(1f / 60f);
    }

    protected static void Wait(float seconds) { Frames((int)Math.Round(seconds * 60)); }

    protected static GameObject Find(string name)
    {
        return Engine.SceneObjects().First(g => g.name == name);
    }

    /// <summary>Runs frames until done holds (or the seconds of real time pass), for answers from the network.</summary>
    protected static void Until(Func<bool> done, double seconds = 5)
    {
        DateTime end = DateTime.Now.AddSeconds(seconds);
        while (!done() && DateTime.Now < end)
        {
            Frames(1);
            Thread.Sleep(2);
        }
    }

    /// <summary>A new object in the scene, switched off so its components wake only when it is switched on.</summary>
    protected static GameObject Make(string name, bool ui = false)
    {
        GameObject go = new GameObject(name);
        go.SetActive(false);
        if (ui) go.AddComponent<RectTransform>();
        return go;
    }

    protected static object Get(object target, string member)
    {
        Type t = target as Type ?? target.GetType();
        object o = target is Type ? null : target;
        FieldInfo f = t.GetField(member, All);
        return f != null ? f.GetValue(o) : t.GetProperty(member, All).GetValue(o);
    }

    protected static void Set(object target, string field, object value)
    {
        Type t = target as Type ?? target.GetType();
        t.GetField(field, All).SetValue(target is Type ? null : target, value);
    }

    protected static object Call(object target, string method, params object[] args)
    {
        Type t = target as Type ?? target.GetType();
        try
        {
            return t.GetMethod(method, All, args.Select(a => a.GetType()).ToArray()).Invoke(target is Type ? null : target, args);
        }
        catch (TargetInvocationException e)
        {
            throw e.InnerException;
        }
    }

    protected string Logged() { return Out.ToString(); }

    /// <summary>
    /// The cross-promo server: WWW's HttpClient reaches every URL through this local proxy. It
    /// answers any .png with a PNG header of Width x Height, else the promo list List (404 when null).
    /// </summary>
    protected static class Promo
    {
        public static string List;
        public static int Served;
        public const int Width = 64, Height = 32;
        static TcpListener listener;

        public static void Start()
        {
            if (listener != null) return;
            listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
            new Thread(Serve) { IsBackground = true }.Start();
        }

        static void Serve()
        {
            while (true)
            {
                using (TcpClient client = listener.AcceptTcpClient())
                    try
                    {
                        NetworkStream stream = client.GetStream();
                        StreamReader reader = new StreamReader(stream, Encoding.ASCII);
                        string request = reader.ReadLine() ?? "";
                        while (!string.IsNullOrEmpty(reader.ReadLine())) { }
                        byte[] body = request.Contains(".png") ? Png() : List == null ? null : Encoding.UTF8.GetPreamble().Concat(Encoding.UTF8.GetBytes(List)).ToArray();
                        string head = body == null ? "HTTP/1.1 404 Not Found\r\nContent-Length: 0" : "HTTP/1.1 200 OK\r\nContent-Length: " + body.Length;
                        stream.Write(Encoding.ASCII.GetBytes(head + "\r\nConnection: close\r\n\r\n"));
                        if (body != null) stream.Write(body);
                        Interlocked.Increment(ref Served);
                    }
                    catch (IOException) { }
            }
        }

        static byte[] Png()
        {
            byte[] b = { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10, 0, 0, 0, 13, (byte)'I', (byte)'H', (byte)'D', (byte)'R', 0, 0, 0, 0, 0, 0, 0, 0, 8, 6, 0, 0, 0 };
            BitConverter.GetBytes(IPAddress.HostToNetworkOrder(Width)).CopyTo(b, 16);
            BitConverter.GetBytes(IPAddress.HostToNetworkOrder(Height)).CopyTo(b, 20);
            return b;
        }
    }
}
