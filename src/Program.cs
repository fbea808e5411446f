/// <summary>
/// Creates the game, adds a VirtualGamePad component, runs the game, then disposes it.
/// </summary>
internal static class Program
{
	private static void Main(string[] args)
	{
		using (var game = new MainGame())
		{
			game.Components.Add(new VirtualGamePad(game));
			game.Run();
		}
	}
}
