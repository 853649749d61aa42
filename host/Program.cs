// The host: does the engine's part for the game (loads the main scene, runs the frame loop) and prints the
// engine's log and each page and popup as it opens. Usage: Host [frames] [--data <folder>]
// (frames: stop after that many; without it, run until interrupted).
using System;
using System.Linq;
using UnityEngine;
using UnityStandIn;

public static class Program
{
    public static int Main(string[] args)
    {
        int frames = int.MaxValue;
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--data") Application.persistentDataPath = args[++i];
            else frames = int.Parse(args[i]);
        }
        Console.WriteLine("[Host] data folder: " + Application.persistentDataPath);

        MainScene.Build();
        MenuPages page = MenuPages.None;
        MenuPopups[] popups = new MenuPopups[0];
        for (int frame = 0; frame < frames; frame++)
        {
            Engine.Frame();
            if (UIManager.Instance.ActivePageType != page)
            {
                page = UIManager.Instance.ActivePageType;
                Console.WriteLine("[Page] " + page);
            }
            MenuPopups[] open = Enum.GetValues(typeof(MenuPopups)).Cast<MenuPopups>().Where(UIManager.Instance.IsPopupActive).ToArray();
            foreach (MenuPopups popup in open.Except(popups)) Console.WriteLine("[Popup] " + popup);
            popups = open;
        }
        return 0;
    }
}
