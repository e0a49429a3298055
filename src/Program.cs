namespace SpaceFighter4
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main(string[] args)
        {
            // Run blocks until the game exits. The using block then disposes it.
            using (Game1 game = new Game1())
            {
                game.Run();
            }
        }
    }
}
