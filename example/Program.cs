/*
 * The host's part for the project's scripts, as Unity and the planner's page play it: builds the
 * scene in code and runs frames.
 *   example/room.txt   the planner: each line "Object Method arg arg ..." is sent to that object's
 *                      method as the string[] the page passes; "wait N" runs N frames.
 *   example/level.xml  a saved level, loaded and played until the player dies and the level is
 *                      reloaded, then played once more with the walls twice as fast.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;

public static class Program
{
    public const float FrameSeconds = 0.1f;

    public static int Main(string[] args)
    {
        if (args.Length != 1)
        {
            Console.Error.WriteLine("usage: dotnet run --project example -- <room.txt | level.xml>");
            return 2;
        }
        // The room's bundle URLs are relative to its file, as a page's are to the page.
        Host.PageUrl = new Uri(Path.GetFullPath(args[0]));
        if (args[0].EndsWith(".xml", StringComparison.Ordinal))
        {
            PlayLevel(File.ReadAllText(args[0]));
        }
        else
        {
            PlayRoom(File.ReadAllLines(args[0]));
        }
        return 0;
    }

    private static void PlayRoom(string[] lines)
    {
        Dictionary<string, GameObject> page = Scenes.Planner();
        foreach (string line in lines.Select(l => l.Trim()).Where(l => l.Length > 0 && !l.StartsWith("#")))
        {
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words[0] == "wait")
            {
                for (int i = int.Parse(words[1]); i > 0; i--)
                {
                    Host.Frame(FrameSeconds);
                    // A frame takes real time, in which downloads go on.
                    Thread.Sleep(10);
                }
                if (Host.Labels.Count > 0)
                {
                    Console.WriteLine("screen: " + string.Join(" | ", Host.Labels));
                }
                continue;
            }
            Console.WriteLine("> " + line);
            page[words[0]].SendMessage(words[1], words.Skip(2).ToArray());
        }
        foreach (ConstructedObject obj in page["Construction"].GetComponent<Construction>().constructed)
        {
            Console.WriteLine(obj.gameObject.name + " at " + obj.position + (obj is ConstructedWall wall && wall.holes != null ? ", holes: " + wall.holes.Length : ""));
        }
        foreach (InventoryItem item in page["Inventory"].GetComponent<Inventory>().inventory)
        {
            Transform placed = item.placeholder.transform;
            Console.WriteLine("item " + item.id + " (" + item.type + ", " + item.status + ") at " + placed.position + " facing " + placed.forward + ", rotation " + placed.eulerAngles
                + (item.gameObject != null ? ", object " + item.gameObject.name + " on layer " + item.gameObject.layer + (item.gameObject.GetComponent<InventoryAsset>().doorIsOpenable ? ", opens" : "") : ", error: " + item.error));
        }
    }

    private static void PlayLevel(string saved)
    {
        // Unity builds the level anew when the death reloads it; PlayerPrefs stay. Two tries, then the end.
        for (int attempt = 1; attempt <= 2; attempt++)
        {
            Scenes.Level level = Scenes.BuildLevel(saved);
            foreach (ConstructedObject obj in level.construction.constructed)
            {
                Renderer shown = obj.gameObject.GetComponent<Renderer>();
                Console.WriteLine("loaded " + obj.gameObject.name + ", material " + shown.sharedMaterial.name + " (UV of a corner " + obj.mesh.uv[1] + ")"
                    + (obj is ConstructedWall wall && wall.holes != null ? ", holes " + string.Join(" ", wall.holes.Select(h => h.hole)) : ""));
            }
            for (int frame = 1; frame <= 1000 && Host.LevelRequests.Count == 0; frame++)
            {
                Host.Frame(FrameSeconds);
                if (frame == 1)
                {
                    Console.WriteLine("try " + attempt + ": the walls close in at " + level.construction.constructed.Last().gameObject.GetComponentInChildren<TranslateWall>().direction.magnitude + " a second");
                }
                if (frame % 5 == 0)
                {
                    Console.WriteLine("t=" + Time.time.ToString("F1") + " minDist=" + level.player.minDist.ToString("F2") + " blur=" + (level.blur.enabled ? level.blur.blurSize.ToString("F2") : "off"));
                }
            }
        }
    }
}
