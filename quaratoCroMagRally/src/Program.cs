namespace quarato.CroMagRally
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main(string[] args)
        {
            // The using block disposes the game once Run returns.
            using (CroMagGame game = new CroMagGame())
            {
                game.Run();
            }
        }
    }
}
