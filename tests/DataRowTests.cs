/*
 * Builds Song and ShopItem objects straight from comma-separated rows and checks how each column
 * is parsed, with no engine or scene. Row splits on every comma, so no cell can hold one.
 * GSetting.IsRelease is static and is read when a Song is built. So each song test sets it first,
 * and the non-release test sets it back right after the constructor so the flag does not carry
 * into tests that follow.
 */
using Xunit;

// The rows of the song and shop tables, read through the game's own classes.
public class DataRowTests
{
    static string[] Row(string csv) { return csv.Split(','); }

    [Fact]
    public void SongRowWithEveryColumnGroup()
    {
        GSetting.IsRelease = true;
        // 21 columns in this order: level, file, name, price and currency; four values not checked
        // here; difficulty and volume; one unchecked value; version; three star bonuses; challenge
        // min, max and step; the try flag (1 reads as true); and the note percent.
        var song = new Song(Row("3,JingleBells_JAMStudio.mp3,Jingle Bells,150,GOLD,10,20,30,2,easy,0.8,2,4,100,200,300,1000,3000,500,1,40"));

        Assert.Equal(3, song.Level);
        Assert.Equal("JingleBells_JAMStudio.mp3", song.Path);
        Assert.Equal(150, song.Price);
        Assert.Equal(Currency.GOLD, song.PriceType);
        // The row's lower-case easy comes back upper-cased.
        Assert.Equal("EASY", song.Difficulty);
        Assert.Equal(0.8f, song.Volume);
        Assert.Equal(4, song.Version);
        Assert.Equal(new[] { 100, 200, 300 }, new[] { song.StarBonus1, song.StarBonus2, song.StarBonus3 });
        Assert.Equal(new[] { 1000, 3000, 500 }, new[] { song.MinChallenge, song.MaxChallenge, song.ChallengeStep });
        Assert.True(song.TryPlay);
        Assert.Equal(40, song.NotePercent);
    }

    [Fact]
    public void SongRowWithoutOptionalColumnsTakesZeroes()
    {
        GSetting.IsRelease = true;
        // Only the first 13 columns are given. The star-bonus, challenge, try and note-percent
        // groups are absent, so they read as zero or false.
        var song = new Song(Row("0,Unity_TheFatRat_Tutorial.mp3,Unity,0,NONE,0,0,0,0,normal,1,1,1"));

        Assert.Equal(Currency.NONE, song.PriceType);
        Assert.Equal(0, song.StarBonus1 + song.StarBonus2 + song.StarBonus3);
        Assert.Equal(0, song.MinChallenge + song.MaxChallenge + song.ChallengeStep);
        Assert.False(song.TryPlay);
        Assert.Equal(0, song.NotePercent);
    }

    [Fact]
    public void SongNotePercentIsFullInNonReleaseBuilds()
    {
        GSetting.IsRelease = false;
        // The row asks for 40 notes per cent, but a Song built while IsRelease is false reads 100.
        var song = new Song(Row("3,a.mp3,A,150,DIAMOND,10,20,30,2,hard,1,2,4,1,2,3,1,2,3,0,40"));
        GSetting.IsRelease = true;

        Assert.Equal(100, song.NotePercent);
    }

    [Fact]
    public void ShopItemRowParsesCurrenciesAndShopType()
    {
        // Seven columns: id, a name (not checked), earned currency, amount earned, price currency,
        // price, shop type.
        var item = new ShopItem(Row("7,Big pack,DIAMOND,500,USD,4.99,TREASURE"));

        Assert.Equal(7, item.Id);
        Assert.Equal(Currency.DIAMOND, item.EarnType);
        Assert.Equal(500f, item.Earn);
        Assert.Equal(Currency.USD, item.PriceType);
        // The text 4.99 parses to the same float as the literal 4.99f, so exact equality holds.
        Assert.Equal(4.99f, item.Price);
        Assert.Equal(ShopType.TREASURE, item.ShopType);
    }
}
