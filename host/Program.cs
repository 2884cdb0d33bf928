// The start: builds the scenes and prefabs that the Unity project held, runs the frame loop and reads typed commands.
using System;

namespace Host {
    public static class Program {
        public static int Main(string[] args) {
            Game game;
            try {
                game = new Game(args);
            } catch (ArgumentException e) {
                Console.Error.WriteLine(e.Message);
                Console.Error.WriteLine(Game.Usage);
                return 2;
            }
            string line;
            while (!game.Finished && (line = Console.ReadLine()) != null) {
                game.Execute(line);
            }
            return 0;
        }
    }
}
