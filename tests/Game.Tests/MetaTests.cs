/*
 * Builds saved games with Play.Saved: a named player, progress on the first map pack and extra
 * state supplied by a callback. Each saved game is then reopened in a new Play, where the chests,
 * the shop and the costumes are driven through UI presses. Settle runs engine frames and closes
 * any dialogue that the map's downloads raise, so later screen checks are not interrupted. OpenAll
 * taps through the chest screen and requires it to return to the map. Results are read from
 * PlayerPrefs, screen text and GameState, and two tests reopen the save once more to check what
 * was kept.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

// Chests, the shop and the outfits, played from saved games.
public class MetaTests
{
    /// <summary>
    /// These are the decoration piece names whose counts are read under bp_m_ keys after a chest is
    /// opened.
    /// </summary>
    static readonly string[] decorations = { "Tree", "Bush", "Rock", "Clock" };

    // Alice got pack 1 on the map, has finished its first _done courses and stands on path slot _done (slot 5 is
    // the path chest).
    static string SavedPlayer(int _done, Action _more)
    {
        // Play.Saved runs this setup in a session, and the directory it returns is used as
        // _gameData by the tests.
        return Play.Saved(play =>
        {
            GameState.Instance.playerName = "Alice";
            play.TapOn("cube Map");
            // The test waits for course 5 to be on screen before touching the tracks, so all five
            // entries of inGameTracks are read after the map is built.
            play.WaitFor(() => play.Screen().Contains("map course 5"));
            for (int i = 0; i < 5; i++)
            {
                // For example, with _done = 2, tracks 0, 1 and 2 are unlocked and the first goals
                // of tracks 0 and 1 are reached, leaving track 2 as the next one.
                TrackManager.Instance.inGameTracks[i].unlocked = i <= _done;
                TrackManager.Instance.inGameTracks[i].goalUnlocked[0] = i < _done;
            }
            GameState.currentPathButton = _done;
            // _more runs last, so it can override anything set above and its changes go into the
            // same save.
            _more();
        });
    }

    // Lets the downloads the map starts (test levels, tournament) answer, closing what they tell, until quiet.
    static void Settle(Play _play)
    {
        // The counter resets whenever a dialogue is closed, so the loop ends only after 150 frames
        // in a row without one: at 4 ms each, at least 600 ms of quiet.
        for (int quiet = 0; quiet < 150; quiet++)
        {
            EngineLoop.Frame();
            System.Threading.Thread.Sleep(4);
            if (GameState.Instance.gameUI.UIDialogue.activeSelf)
            {
                _play.Do("press Canvas/UIDialogue okClick");
                quiet = 0;
            }
        }
    }

    // The chest button, tapped until every item is out and the chest screen leaves for the map.
    static void OpenAll(Play _play)
    {
        // The loop is capped at 10 presses. Each press is followed by 30 frames so the chest
        // animation can move on to the next item.
        for (int i = 0; i < 10 && GameState.currentGameState == gameState.OpenChest; i++)
        {
            _play.Do("press Canvas/UIOpenChest Open", "wait 30");
        }
        // If the cap is reached while the chest screen is still open, the test fails here instead
        // of settling.
        Assert.Equal(gameState.Map, GameState.currentGameState);
        Settle(_play);
    }

    [Fact]
    public void PathChestOpensNowForGemsAndGivesItsItems()
    {
        string dir = SavedPlayer(5, () =>
        {
            GameState.gemsCount = 20;
            // The main chest timer is set 115 minutes ahead, so the chest is still locked and its
            // open-now price is expected to be 12 gems.
            GameState.Instance.WriteTimestamp("unbiasedmain", DateTime.UtcNow.AddMinutes(115));
        });
        using (Play play = new Play(_gameData: dir))
        {
            play.TapOn("cube Map");
            Settle(play);
            Assert.Contains("chestInfoUI/chestGemsText: Open 12", play.Screen());
            play.TapOn("map chest");
            string info = play.Screen();
            Assert.Contains("titleText: Rare Chest", info);
            Assert.Contains("priceText: Open now for 12", info);

            play.Do("press Canvas/UIChestInfo OpenButton");
            Assert.Contains("countText: 5", play.Screen());
            // Paying for the chest leaves 20 − 12 = 8 gems, and the chest holds 5 items.
            Assert.Equal(8, PlayerPrefs.GetInt("gems"));
            OpenAll(play);
            // A rare chest: 4 gems, 10 of one decoration, three draws of tokens.
            Assert.Equal(12, PlayerPrefs.GetInt("gems"));
            // The four bp_m_ counts must add up to 22, written as 4 × 3 + 10, where 10 is the
            // chest's decoration.
            Assert.Equal(4 * 3 + 10, decorations.Sum(d => PlayerPrefs.GetInt("bp_m_" + d)));
            // Token kinds vary from run to run, so only the total of the three kinds is checked.
            Assert.True(PlayerPrefs.GetInt("tokens_common") + PlayerPrefs.GetInt("tokens_rare") + PlayerPrefs.GetInt("tokens_epic") >= 3);
            Assert.Equal(1, PlayerPrefs.GetInt("path_chest_opened"));
        }
    }

    [Fact]
    public void FreeChestAfterTheAdPaysForTheStarChest()
    {
        string dir = SavedPlayer(2, () =>
        {
            GameState.gemsCount = 2;
            GameState.starsCount = 12;
            GameState.Instance.WriteTimestamp("unbiasedstar", DateTime.UtcNow.AddMinutes(25));
            // SaveBuildingPieces writes the changed counts, so the reopened session starts from
            // 995.
            GameState.buildingPieces.pieces.ForEach(p => p.maxCount = 995);
            GameState.buildingPieces.SaveBuildingPieces();
        });
        using (Play play = new Play(_gameData: dir))
        {
            play.TapOn("cube Map");
            Settle(play);
            Assert.Contains("chestStarsGemCountText: Open 3", play.Screen());
            play.Do("press Canvas/UIMap StarChestButton");
            Assert.Contains("priceText: Open now for 3", play.Screen());
            play.Do("press Canvas/UIChestInfo OpenButton");
            Assert.Contains("message: You need 3 gems to open this chest now.", play.Screen());
            // The refused purchase leaves the player's 2 gems untouched.
            Assert.Equal(2, GameState.gemsCount);
            play.Do("press Canvas/UIDialogue okClick", "press Canvas/UIChestInfo Hide");

            play.Do("press Canvas/UIMap FreeChestButton");
            Assert.Contains("timerText: Watch an ad to open it!", play.Screen());
            // The ad path opens the free chest after 70 frames of waiting, and the chest holds 3
            // items.
            play.Do("press Canvas/UIChestInfo AdButton", "wait 70");
            Assert.Contains("countText: 3", play.Screen());
            OpenAll(play);
            // A common chest: 2 gems and 10 of one decoration, whose stock stops at 999.
            Assert.Equal(4, PlayerPrefs.GetInt("gems"));
            // The counts are sorted, so it does not matter which decoration was drawn; only that
            // one goes past 995 and stops at 999.
            Assert.Equal(new[] { 995, 995, 995, 999 }, decorations.Select(d => PlayerPrefs.GetInt("bp_m_" + d)).OrderBy(n => n));
            play.Do("press Canvas/UIMap FreeChestButton");
            Assert.Contains("Collect your Free Chest every 4 hours!", play.Screen());
            // A free chest that was just opened shows 3h 59m left of its 4-hour wait.
            Assert.Contains("chestFreeTimerText: 3h 59m", play.Screen());
            play.Do("press Canvas/UIDialogue okClick");

            // With 4 gems the 3-gem price is now paid, leaving 1.
            play.Do("press Canvas/UIMap StarChestButton", "press Canvas/UIChestInfo OpenButton");
            Assert.Equal(1, PlayerPrefs.GetInt("gems"));
            OpenAll(play);
            Assert.Equal(0, PlayerPrefs.GetInt("stars"));
            // The star chest spends all 12 stars, and its 2 gems bring the total from 1 to 3.
            Assert.Equal(3, PlayerPrefs.GetInt("gems"));
            Assert.Contains("chestStarsStarsCount: 0/12", play.Screen());
            Assert.InRange(PlayerPrefs.GetInt("star_chest_type"), 0, 1);
        }
    }

    [Fact]
    public void ShopSellsTokensForGemsAndGemPacksStayUnpaid()
    {
        string dir = SavedPlayer(0, () => GameState.gemsCount = 5);
        using (Play play = new Play(_gameData: dir))
        {
            play.TapOn("cube Map");
            Settle(play);
            play.Do("press Canvas/UIMap/ShopButton onClick");
            // Without a store, gem packs show N/A, and buying one only raises the
            // store-unavailable dialogue while the gem count stays at 5.
            Assert.Contains("gemIapPriceText0: N/A", play.Screen());
            play.Do("press Canvas/UIShop GemsButton 1");
            Assert.Contains("title: Store unavailable", play.Screen());
            Assert.Contains("shopGemsText: 5", play.Screen());
            play.Do("press Canvas/UIDialogue okClick");

            // Epic 4 gems, rare 2 (refused with 1 left), common 1.
            play.Do("press Canvas/UIShop TokenButton 2", "press Canvas/UIShop TokenButton 1", "press Canvas/UIShop TokenButton 0", "wait 90");
            string shown = play.Screen();
            Assert.Contains("shopGemsText: 0", shown);
            Assert.Contains("shopEpicCountText: 1/10", shown);
            Assert.Contains("shopRareCountText: 0/10", shown);
            Assert.Contains("shopCommonCountText: 1/10", shown);
            Assert.Contains("UIInfo/gemsText: 0", shown);
        }
        using (Play again = new Play(_gameData: dir))
        {
            // The tuple is ordered gems, common, rare, epic, matching the shop results after a
            // restart.
            Assert.Equal((0, 1, 0, 1), (GameState.gemsCount, GameState.commonTokenCount, GameState.rareTokenCount, GameState.epicTokenCount));
        }
    }

    [Fact]
    public void OutfitUnlocksForTenTokensAndTheBallWearsIt()
    {
        string dir = SavedPlayer(0, () => GameState.commonTokenCount = 12);
        using (Play play = new Play(_gameData: dir))
        {
            play.TapOn("cube Costumes");
            Settle(play);
            Assert.Contains("Hat-Cap/tokenHolder/tokenText: COMMON", play.Screen());
            // PointerDown and then PointerClick are sent, as a real tap would send them. The
            // Police Hat needs rare tokens, so the player's 12 common tokens cannot unlock it.
            play.Do("press Canvas/UICostumes/buttonHolder/Hat-Cop PointerDown", "press Canvas/UICostumes/buttonHolder/Hat-Cop PointerClick");
            Assert.Contains("You need 10 RARE tokens to unlock Police Hat.", play.Screen());
            play.Do("press Canvas/UIDialogue okClick");

            play.Do("press Canvas/UICostumes/buttonHolder/Hat-Cap PointerDown", "press Canvas/UICostumes/buttonHolder/Hat-Cap PointerClick");
            string shown = play.Screen();
            Assert.Contains("costumeText: Baseball Cap equipped", shown);
            // Unlocking the cap costs 10 common tokens, so 12 − 10 = 2 remain.
            Assert.Contains("UICostumes/commonTokensText: 2/10", shown);
            Assert.DoesNotContain("Hat-Cap/tokenHolder", shown);
        }
        using (Play again = new Play(_gameData: dir))
        {
            again.TapOn("cube Costumes");
            Assert.Contains("UICostumes/commonTokensText: 2/10", again.Screen());
            Transform body = GameState.Instance.ball.GetComponent<Ball>().body.transform;
            // After the restart the ball's body must have a child named Hat-Cap, so the equipped
            // outfit was kept.
            Assert.Contains(body.Cast<Transform>(), t => t.name.StartsWith("Hat-Cap"));
        }
    }
}
