// The start: plays Unity's part. It builds the menu scene, then reads one command a line from standard
// input, runs it on the engine stand-in and prints the text screen after each.
using System;
using UnityEngine;

namespace CALBERIA.Example
{
    public static class Program
    {
        public static void Main()
        {
            Scenes.Start();
            Console.WriteLine(TextScreen.Render());
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (line.Trim() == "quit")
                    break;
                string error = Commands.Run(line, true);
                Console.WriteLine(error ?? TextScreen.Render());
            }
            Engine.Quit();
        }
    }
}
