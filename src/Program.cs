/*
 * Builds GameMain, runs its loop, and disposes it when the loop ends.
 */
namespace XFile
{
    static class Program
    {
        static void Main()
        {
            using (GameMain game = new GameMain())
            {
                game.Run();
            }
        }
    }
}
