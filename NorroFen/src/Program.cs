namespace NorroFen
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main(string[] args)
        {
            // The using block disposes the game after Run returns.
            using (SvMainGame game = new SvMainGame())
            {
                game.Run();
            }
        }
    }
}
