using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// Runs the game's scenes through the host's Session; code in Run(...) runs inside the player's AppDomain.
public static class Game
{
    public static Session Start(string mode, int players)
    {
        return new Session(mode, players, Path.Combine(Path.GetTempPath(), "games-tests", Guid.NewGuid().ToString()));
    }

    // Four players in the painter level: the round starts by itself; the tests draw as the first.
    public static Session Fight(out PlayerDomain p)
    {
        Session s = Start("painter", 4);
        foreach (PlayerDomain each in s.Players)
        {
            each.Click("Play");
            s.Run(0.5f);
        }
        p = s.Players[0];
        Assert.True(s.Until(() => s.Players.All(each => each.Run(() => LevelManager.instance != null && LevelManager.instance.state == LevelManager.LState.FIGHT)), 0.5f));
        return s;
    }

    public static string MyPlane(PlayerDomain p) { return "Plane" + p.Run(() => (int)PhotonNetwork.player.CustomProperties["spawn"]); }

    public static Draw MyDraw() { return GameManager.singleton.LocalPlayer().draw; }

    // The picture as rows of '#' (not white) and '.', row 0 at the bottom.
    public static string[] Art(Texture2D t)
    {
        return Enumerable.Range(0, t.height).Select(y => new string(Enumerable.Range(0, t.width).Select(x => t.GetPixel(x, y) == Color.white ? '.' : '#').ToArray())).ToArray();
    }

    public static int Inked(string[] art) { return art.Sum(r => r.Count(c => c == '#')); }

    public static string[] Painted(PlayerDomain p) { return p.Run(() => Art(MyDraw().textureNew)); }

    public static int Errors(PlayerDomain p) { return p.Run(() => Engine.Errors.Count); }

    // Presses the left button aiming at (d, d) of the canvas, moves along the diagonal through the others, releases at the last.
    public static void Drag(Session s, PlayerDomain p, string canvas, params float[] diagonal)
    {
        p.AimAt(canvas, diagonal[0], diagonal[0]);
        p.Mouse(0, true);
        s.Frame();
        foreach (float d in diagonal)
        {
            p.AimAt(canvas, d, d);
            s.Frame();
        }
        p.Mouse(0, false);
        s.Frame();
    }

    // Everything inked lies within a box from about 38 to 64 on both axes, as a box dragged from 0.3 to 0.5 leaves.
    public static void OnlyTheSmallBox(string[] art)
    {
        Assert.True(Inked(art) > 150);
        Assert.All(Enumerable.Range(0, 128), y => Assert.All(Enumerable.Range(0, 128), x => Assert.True(art[y][x] == '.' || x >= 35 && x <= 67 && y >= 35 && y <= 67)));
    }
}

public class DrawTests
{
    static Texture2D oldest;

    [Fact]
    public void PenStrokeIsJoinedFromFrameToFrameAndUndoRedoTakeItBackAndForth()
    {
        PlayerDomain p;
        using (Session s = Game.Fight(out p))
        {
            s.Stroke(new[] { p }, Game.MyPlane, 0.2f, 0.5f, 0.8f, 0.5f, 4);
            string[] art = Game.Painted(p);
            Assert.All(Enumerable.Range(27, 74), x => Assert.Contains(art.Skip(60).Take(8), row => row[x] == '#'));
            s.Tap(p, KeyCode.Z);
            Assert.Equal(0, Game.Inked(Game.Painted(p)));
            s.Tap(p, KeyCode.X);
            Assert.Equal(art, Game.Painted(p));
            Assert.Equal(0, Game.Errors(p));
        }
    }

    [Fact]
    public void BoxAndLinePreviewsFollowTheCursorAndLeaveNothingBehind()
    {
        PlayerDomain p;
        using (Session s = Game.Fight(out p))
        {
            s.Tap(p, KeyCode.Alpha6);
            Game.Drag(s, p, Game.MyPlane(p), 0.3f, 0.5f, 0.8f, 0.6f, 0.5f);
            Game.OnlyTheSmallBox(Game.Painted(p));
            // A line of a hundred pixels and more has no gaps.
            s.Tap(p, KeyCode.Alpha8);
            Game.Drag(s, p, Game.MyPlane(p), 0.1f, 0.9f);
            string[] art = Game.Painted(p);
            Assert.All(Enumerable.Range(14, 100), k => Assert.Contains('#', art[k].Substring(k - 1, 3)));
        }
    }

    [Fact]
    public void EraserFillRightButtonAndClearingTheCanvas()
    {
        PlayerDomain p;
        using (Session s = Game.Fight(out p))
        {
            // A circle filled inside: the fill keeps to the 4-connected area and stays within the ring.
            s.Tap(p, KeyCode.Alpha7);
            s.Stroke(new[] { p }, Game.MyPlane, 0.2f, 0.2f, 0.8f, 0.8f, 3);
            s.Tap(p, KeyCode.Alpha5);
            s.ClickAt(p, Game.MyPlane(p));
            string[] art = Game.Painted(p);
            Assert.Equal('#', art[64][64]);
            Assert.Equal('.', art[5][5]);
            Assert.Equal('.', art[120][120]);
            // The eraser and the right button each clear a Tool_Size square as they pass.
            s.Tap(p, KeyCode.Alpha3);
            s.Stroke(new[] { p }, Game.MyPlane, 0.3f, 0.5f, 0.4f, 0.5f, 4);
            s.Stroke(new[] { p }, Game.MyPlane, 0.6f, 0.5f, 0.7f, 0.5f, 4, 1);
            art = Game.Painted(p);
            Assert.Equal('.', art[64][45]);
            Assert.Equal('.', art[64][83]);
            Assert.Equal('#', art[64][64]);
            // C asks, Enter clears, and the history starts again from the blank canvas.
            s.Tap(p, KeyCode.C);
            Assert.True(p.Run(() => GameManager.singleton.ClearPanel.activeSelf && !Game.MyDraw().canPaint));
            s.Tap(p, KeyCode.Return);
            Assert.Equal(0, Game.Inked(Game.Painted(p)));
            Assert.True(p.Run(() => !GameManager.singleton.ClearPanel.activeSelf && Game.MyDraw().savedTextures.Count == 1));
        }
    }

    [Fact]
    public void HistoryKeepsTheLastTwentyPictures()
    {
        PlayerDomain p;
        using (Session s = Game.Fight(out p))
        {
            p.Run(() => { oldest = Game.MyDraw().savedTextures[0]; return 0; });
            for (int i = 0; i < 22; i++) s.ClickAt(p, Game.MyPlane(p), 0.1f + i * 0.03f, 0.5f);
            Assert.Equal(20, p.Run(() => Game.MyDraw().savedTextures.Count));
            // The picture dropped from the history is destroyed.
            Assert.True(p.Run(() => oldest == null));
            for (int i = 0; i < 20; i++) s.Tap(p, KeyCode.Z);
            // Nineteen steps back: the dots of the first three clicks stay.
            Assert.Equal(3, Game.Inked(Game.Painted(p)));
        }
    }

    [Fact]
    public void HotkeysSwitchToolsAndOpenAndClosePanels()
    {
        PlayerDomain p;
        using (Session s = Game.Fight(out p))
        {
            s.Tap(p, KeyCode.Alpha8);
            s.Run(0.2f);
            Assert.Equal("Line 7", p.Run(() => Game.MyDraw().Type + " " + Array.FindIndex(Game.MyDraw().Tool_Objects, o => o.activeSelf)));
            p.Run(() => { Input.SetScroll(1); return 0; });
            s.Frame();
            Assert.Equal(3, p.Run(() => Game.MyDraw().Tool_Size));
            Func<string> panels = () => string.Join(",", new[] { "ColorPanel", "FriendList", "RIList", "OptionsPanel", "EscButton", "Help0" }
                .Where(n => GameObject.Find(n) != null)) + " paint:" + Game.MyDraw().canPaint;
            KeyCode[] keys = { KeyCode.Escape, KeyCode.Alpha1, KeyCode.Tab, KeyCode.F, KeyCode.LeftShift };
            foreach (KeyCode k in keys) s.Tap(p, k);
            Assert.Equal("ColorPanel,FriendList,RIList,OptionsPanel,EscButton,Help0 paint:False", p.Run(panels));
            Assert.StartsWith("Guest", p.Run(() => GameManager.singleton.RIListText.text));
            foreach (KeyCode k in keys) s.Tap(p, k);
            Assert.Equal(" paint:True", p.Run(panels));
        }
    }
}
