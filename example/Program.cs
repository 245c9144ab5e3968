using System;
using UnityEngine;

// The start: plays the engine's part for one small battle scene built from the game's own classes.
public static class Program
{
    public static void Main()
    {
        Host.Reset();
        GameObject worldObject = new GameObject("World");
        worldObject.AddComponent<ELVONEXWorldController>();
        for (int i = 0; i < 300; i++) {
            Host.Frame(0.02f);
        }
        Console.WriteLine("frames run: " + Host.FrameCount);
        Host.Quit();
    }
}
