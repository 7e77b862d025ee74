// The start, in place of the menu and the Unity player: joins the room named on the command line, builds the Game scene
// and runs the frames on typed input.
using System;
using UnityEngine;

public static class Program
{
    /// Game ROOM [visible|hidden]
    public static void Main(string[] args)
    {
        MenuHandler.RoomToJoin = args.Length > 0 ? args[0] : "Game";
        MenuHandler.RoomVisibility = args.Length < 2 || args[1] != "hidden";
        GameScene.Build();
        Player.Run(Console.In);
    }
}
