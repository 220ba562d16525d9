/*
 * Checks the token rules directly on the bank and the settings, without opening the window. Each
 * test starts from a fresh world that is already loaded with one token each of colours 0, 1 and 2.
 * The tests cover how Reward and Redeem react to Don't receive, Don't redeem and the infinite
 * colour, and how the settings file round-trips and falls back on bad lines.
 */
using System.IO;
using TokenManager;
using Xunit;

// The rules under the jobs: what the game's reward and redeem do with each setting
public class RuleTests : World
{
    public RuleTests()
    {
        Start();
        Bank.Load(0, 1, 2);
    }

    [Fact]
    public void RewardIsIgnoredOnlyForDontReceive()
    {
        // Reward(1) is dropped because colour 1 blocks rewards, while Reward(2) appends, so 0, 1,
        // 2 becomes 0, 1, 2, 2.
        Settings.BlockRewards[1] = true;
        Bank.Reward(1);
        Bank.Reward(2);
        Assert.Equal(new[] { 0, 1, 2, 2 }, Bank.tokens);
    }

    [Fact]
    public void RedeemFollowsDontRedeemThenInfinite()
    {
        // Don't redeem on colour 0 wins even when colour 0 is the infinite one, so Redeem(0) fails
        // and token 0 stays.
        Settings.Use[0] = false;
        Settings.InfiniteColor = 0;
        Assert.False(Bank.Redeem(0));
        // An infinite colour redeems without losing its token. Colour 2 loses its only token, so
        // its second Redeem fails, leaving 0 and 1.
        Settings.InfiniteColor = 1;
        Assert.True(Bank.Redeem(1));
        Assert.True(Bank.Redeem(2));
        Assert.False(Bank.Redeem(2));
        Assert.Equal(new[] { 0, 1 }, Bank.tokens);
    }

    [Fact]
    public void KeepGivesOnlyTheInfiniteColourAToken()
    {
        Bank.tokens.Clear();
        // With no tokens at all, the infinite colour gets a token back within 0.3 s of play, and
        // no other colour does.
        Tokens.ToggleInfinite(3);
        Wait(0.3f);
        Assert.Equal(new[] { 3 }, Bank.tokens);
    }

    [Fact]
    public void SettingsAreSavedAndLoadedAgain()
    {
        Settings.Use[2] = false;
        Settings.BlockRewards[3] = true;
        Tokens.ToggleInfinite(1);
        // The three changes above reach the file with no explicit save call, so Load reads them
        // back.
        Settings.Load();
        Assert.Equal(new[] { true, true, false, true }, Settings.Use);
        Assert.Equal(new[] { false, false, false, true }, Settings.BlockRewards);
        Assert.Equal(1, Settings.InfiniteColor);
        // A Use line with only two values and an InfiniteColor that is not a number both fall
        // back, to all true and to -1.
        File.WriteAllText(Path.Combine(Dir, "fenbevo.tokenmanager.settings.txt"), "Use = true,false\nInfiniteColor = x");
        Settings.Load();
        Assert.Equal(new[] { true, true, true, true }, Settings.Use);
        Assert.Equal(-1, Settings.InfiniteColor);
    }
}
