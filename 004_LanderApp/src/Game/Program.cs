using Game;

#if WINDOWS || LINUX
namespace Game
{
    internal static class Launcher
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main(string[] args)
        {
            using (var game = new MainGame())
                game.Run();
        }
    }
}
#endif
