/*
 * Tests for BlockGame and RankList. The BlockGame tests fill Field by hand, place a piece with
 * SetPiece and call Drop, then check Score, Lines, Field and GameOver. The RankList tests build a
 * list from five "score,name" strings and check IsEntry, Add and ToStrings.
 */
using Blockpuzzle;
using Xunit;

namespace Blockpuzzle.Tests;

public class BlockGameTests
{
    /// <summary>
    /// Piece indices passed as the first argument of SetPiece.
    /// </summary>
    private const int I = 0, O = 1;

    [Fact]
    public void FilledRowsAreClearedAndScored()
    {
        const int rows = 4;
        var game = new BlockGame();
        // The bottom rows are full but for the right column; a block sits just above them.
        for (int y = BlockGame.Height - rows; y < BlockGame.Height; ++y)
            for (int x = 0; x < BlockGame.Width - 1; ++x)
                game.Field[y, x] = 1;
        // This block sits above the four nearly full rows; with all four cleared, the test expects
        // it to end on the bottom row.
        game.Field[BlockGame.Height - rows - 1, 0] = 3;
        // An upright I fills the right column of the bottom four rows.
        game.SetPiece(I, BlockGame.Width - 3, BlockGame.Height - 4, 1);

        game.Drop();

        // Four rows cleared by one drop are expected to give 800 points.
        Assert.Equal(800, game.Score);
        Assert.Equal(rows, game.Lines);
        Assert.Equal(3, game.Field[BlockGame.Height - 1, 0]);
        Assert.False(game.GameOver);
    }

    [Fact]
    public void PieceThatCannotEnterEndsTheGame()
    {
        var game = new BlockGame();
        // The top four rows are filled except column 0, so only a one-column gap is left where
        // pieces enter.
        for (int y = 0; y < 4; ++y)
            for (int x = 1; x < BlockGame.Width; ++x)
                game.Field[y, x] = 1;
        game.SetPiece(O, 0, BlockGame.Height - 2);

        game.Drop();

        Assert.True(game.GameOver);
        // Once the game is over, moves and steps down are refused.
        Assert.False(game.Move(-1));
        Assert.False(game.Down());
    }
}

public class RankListTests
{
    [Fact]
    public void NewScoreEntersInItsPlaceAndTheSixthFallsOut()
    {
        // Entries are in descending score order. 350 goes in between 400 and 300, and 100 drops
        // off the end.
        var rank = new RankList("500,a", "400,b", "300,c", "200,d", "100,e");

        Assert.True(rank.IsEntry(350));
        rank.Add(350, "new");

        Assert.Equal(new[] { "500,a", "400,b", "350,new", "300,c", "200,d" }, rank.ToStrings());
    }

    [Fact]
    public void ScoreBelowTheFifthDoesNotEnter()
    {
        var full = new RankList("500,a", "400,b", "300,c", "200,d", "100,e");
        // A score equal to the fifth entry does not enter.
        Assert.False(full.IsEntry(100));
        // Empty strings are free places, so any score enters a list that is not full.
        Assert.True(new RankList("500,a", "", "", "", "").IsEntry(50));
    }

    [Fact]
    public void RankStringsReadBackWithCommaInName()
    {
        // Only the first comma separates the score, so the name keeps its own comma. "bad" has no
        // comma and gives no entry, and ToStrings pads the output back to five strings.
        var rank = new RankList("900,Smith, John", "", "bad", "", "");

        Assert.Single(rank.List);
        Assert.Equal(900, rank.List[0].score);
        Assert.Equal("Smith, John", rank.List[0].name);
        Assert.Equal(new[] { "900,Smith, John", "", "", "", "" }, rank.ToStrings());
    }
}
