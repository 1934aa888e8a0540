// Stand-in for the game server, which is not rebuilt here: it plays no rules of the game and
// deals, checks and scores nothing. It answers the client's five endpoints from a JSON state
// (info, hands, validMoves) and only passes the turn on when a move is chosen.
using System.Text.Json.Nodes;

public static class GameServer
{
    /// <summary>
    /// Usage: dotnet run --project stubs/Backend -- &lt;state file&gt; --urls http://127.0.0.1:5000
    /// </summary>
    public static void Main(string[] args)
    {
        Start(JsonNode.Parse(File.ReadAllText(args[0])), args[1..]).WaitForShutdown();
    }

    /// <summary>
    /// Starts the server on the given state; args are ASP.NET's, such as --urls.
    /// </summary>
    public static WebApplication Start(JsonNode state, params string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        // Only the start-up lines and the chosen moves are written, not every poll.
        builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
        var app = builder.Build();
        var info = state["info"];
        Map("/player_info", form => info.DeepClone());
        Map("/my_turn", form => info["currentPlayer"].ToString() == form["id"]);
        Map("/hand_view", form => (string)state["hands"]?[form["id"].ToString()] ?? "");
        Map("/valid_moves", form => (string)state["validMoves"]?[form["id"].ToString()] ?? "");
        Map("/chosen_move", form =>
        {
            Console.WriteLine($"player {form["id"]} chose move {form["data"]}");
            info["currentPlayer"] = ((int)info["currentPlayer"] + 1) % info["players"].AsArray().Count;
            return true;
        });
        app.Start();
        return app;

        // Every endpoint is a POST whose form names the player in `id`, answered as {"data": ...}.
        void Map(string path, Func<IFormCollection, JsonNode> answer)
        {
            app.MapPost(path, async (HttpRequest request) =>
            {
                var form = await request.ReadFormAsync();
                lock (state)
                    return Results.Text(new JsonObject { ["data"] = answer(form) }.ToJsonString(), "application/json");
            });
        }
    }
}
