// The start: builds the game's scene as Unity would load it, runs the frame loop and turns typed
// commands into the player's input (see the README for the commands).
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class Program
{
    /// <summary>
    /// Every command advances the scene in steps of this size, so "wait 1" runs 60 frames and a
    /// drag's twelve moves take 0.2 s.
    /// </summary>
    const float FrameTime = 1f / 60f;

    public static int Main(string[] args)
    {
        string data = Path.Combine(Environment.CurrentDirectory, "data");
        // Arguments are read as flag and value pairs. An unknown flag is skipped together with its
        // value, and a last flag with nothing after it is ignored because the loop needs i + 1 in
        // range.
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            if (args[i] == "--data") data = args[i + 1];
            else if (args[i] == "--seed") UnityEngine.Random.seed = int.Parse(args[i + 1]);
        }
        // The folder is created before use, and its absolute path becomes persistentDataPath, so a
        // relative --data value is resolved against the current directory once, here.
        Directory.CreateDirectory(data);
        Application.persistentDataPath = Path.GetFullPath(data);

        // The scene has to exist before the first command, because Find and Show search only
        // Engine.SceneObjects.
        Engine.Load(Scene.Build);

        string line;
        // Reading stops on a quit request from the game, at the end of input or on the quit
        // command; Main returns 0 in each case.
        while (!Application.quitRequested && (line = Console.ReadLine()) != null)
        {
            // Empty entries are dropped, so runs of spaces give no blank words; blank lines and
            // lines starting with # are skipped.
            string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0 || words[0].StartsWith("#")) continue;
            if (words[0] == "quit") break;
            // Only these errors are printed as "? line: message", after which reading goes on: bad
            // numbers, a missing argument past the end of words, an unknown key name and Find's
            // "no active" error. Any other exception leaves Main.
            try
            {
                Run(words);
            }
            catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException)
            {
                Console.WriteLine("? " + line + ": " + e.Message);
            }
        }
        return 0;
    }

    static void Run(string[] words)
    {
        switch (words[0])
        {
            case "wait":
                float seconds = float.Parse(words[1], CultureInfo.InvariantCulture);
                // The small tolerance keeps float drift from adding a frame: for "wait 1" the sum
                // of sixty 1/60 steps can land just under 1, and without it a 61st frame would
                // run. A quit request ends the wait early.
                for (float t = 0; t < seconds - 1e-4f && !Application.quitRequested; t += FrameTime) Engine.Frame(FrameTime);
                break;
            case "tap":
                // One frame follows the press, so scripts see it before the next command is read.
                Input.PressMouse();
                Engine.Frame(FrameTime);
                break;
            case "key":
                // Enum.Parse matches KeyCode member names with case, and an unknown name throws
                // ArgumentException, which Main reports.
                Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), words[1]));
                Engine.Frame(FrameTime);
                Engine.Frame(FrameTime);
                break;
            case "click":
                // All words after the command form the name, joined by single spaces, so "click
                // Poster Gold" finds the object named "Poster Gold". Only an object with a
                // Selectable matches.
                EventSystem.Click(Find(string.Join(" ", words.Skip(1)), g => g.GetComponent<Selectable>() != null));
                Engine.Frame(FrameTime);
                break;
            case "drag":
                // The last word is the distance and the words between form the name: "drag
                // GaleryScroll -300" drags GaleryScroll by -300.
                Drag(string.Join(" ", words.Skip(1).Take(words.Length - 2)), float.Parse(words[words.Length - 1], CultureInfo.InvariantCulture));
                break;
            case "pause":
                Engine.Pause(true);
                break;
            case "resume":
                Engine.Pause(false);
                break;
            case "show":
                Show();
                break;
            default:
                Console.WriteLine("? unknown command " + words[0]);
                break;
        }
    }

    static GameObject Find(string name, Func<GameObject, bool> kind)
    {
        // Inactive objects are skipped, so a name repeated in every location resolves to the copy
        // in the location now shown. If several active objects still match, the last one
        // SceneObjects yields is taken.
        GameObject go = Engine.SceneObjects().LastOrDefault(g => g.name == name && g.activeInHierarchy && kind(g));
        if (go == null) throw new ArgumentException("no active " + name);
        return go;
    }

    // A swipe over 0.2 s, delivered as the scroll view's drag events (begin, moves, end).
    static void Drag(string name, float dx)
    {
        ScrollRect scroll = Find(name, g => g.GetComponent<ScrollRect>() != null).GetComponent<ScrollRect>();
        ScrollRectSnapping snapping = scroll.GetComponent<ScrollRectSnapping>();
        snapping.OnBeginDrag();
        // The distance is split into 12 moves with a frame after each, which is 0.2 s at 60 frames
        // per second; for dx -300 each move is -25.
        for (int i = 0; i < 12; i++)
        {
            scroll.Drag(dx / 12);
            Engine.Frame(FrameTime);
        }
        snapping.OnEndDrag();
    }

    static void Show()
    {
        foreach (GameObject go in Engine.SceneObjects().Where(g => g.activeInHierarchy))
        {
            Text text = go.GetComponent<Text>();
            // Disabled or empty texts are left out of the listing.
            if (text != null && text.enabled && text.text.Length > 0)
                Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "text {0}: \"{1}\" alpha {2:0.00}", go.name, text.text.Replace("\n", " "), text.color.a));
            SpriteRenderer sprite = go.GetComponent<SpriteRenderer>();
            // A sprite's visible alpha is its colour alpha times its material alpha, because Scene
            // fades sprites through the material. Below 0.01 the sprite counts as hidden and is
            // not listed.
            float alpha = sprite == null ? 0 : sprite.color.a * sprite.material.color.a;
            if (sprite != null && sprite.enabled && alpha > 0.01f)
                Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "sprite {0} at {1} alpha {2:0.00}", go.name, go.transform.position, alpha));
            Image image = go.GetComponent<Image>();
            if (image != null && image.enabled && image.color.a > 0.01f)
                Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "image {0} alpha {1:0.00}", go.name, image.color.a));
            RawImage raw = go.GetComponent<RawImage>();
            if (raw != null && raw.enabled && raw.texture is RenderTexture)
            {
                // What the panel shows: the render texture, read as the renderer would draw it.
                RenderTexture.active = (RenderTexture)raw.texture;
                Texture2D shown = new Texture2D(1, 1);
                shown.ReadPixels(new Rect(0, 0, 1, 1), 0, 0);
                Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "image {0}: {1}x{2} {3} alpha {4:0.00}", go.name, raw.texture.width, raw.texture.height, shown.GetPixel(0, 0), raw.color.a));
            }
        }
        // Each snapshot ends with the main camera's background and a "--" line, so the output of
        // one show can be told from the next.
        Console.WriteLine("camera " + Camera.main.backgroundColor);
        Console.WriteLine("--");
    }
}
