// Starts the host and reads its commands from standard input, one a line, until quit or the end of input.
Game game = new Game();
string line;
while ((line = System.Console.ReadLine()) != null)
    if (!game.Run(line))
        return;
game.Quit();
