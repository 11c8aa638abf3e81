/*
 * Drives a one-player session through the offline drawing board and the menu widgets, reading
 * results inside the player's domain through p.Run. The offline test reaches DrawLocal by name,
 * draws a box and pen dots, and then checks how the capped history trims itself, drops the redo
 * branch after a new stroke, and is wiped by the bomb. The widget test checks the FPS label, the
 * second colour tab, the default look of the menu player and the title text.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class OfflineAndWidgetTests
{
    /// <summary>
    /// Looked up by object name on every call, so each lambda sees the component of whichever scene
    /// is loaded at that moment.
    /// </summary>
    static DrawLocal Local() { return GameObject.Find("DrawLocal").GetComponent<DrawLocal>(); }

    /// <summary>
    /// Written and read only inside p.Run lambdas. Unity's == treats a destroyed texture as null,
    /// which lets the later check tell whether a picture was destroyed.
    /// </summary>
    static Texture2D oldest, newest;

    [Fact]
    public void OfflineDrawingTakesBoxesAndPenAndKeepsThirteenPictures()
    {
        using (Session s = Game.Start("local", 1))
        {
            PlayerDomain p = s.Players[0];
            p.Click("DrawOffline");
            s.Run(0.3f);
            p.Run(() => { oldest = Local().savedTextures[0]; return 0; });
            p.Run(() => Local().Type = BrushType.Box);
            Game.Drag(s, p, "Canvas", 0.3f, 0.5f, 0.8f, 0.6f, 0.5f);
            Game.OnlyTheSmallBox(p.Run(() => Game.Art(Local().textureNew)));
            p.Run(() => Local().Type = BrushType.Pen);
            for (int i = 0; i < 14; i++) s.ClickAt(p, "Canvas", 0.1f + i * 0.02f, 0.9f);
            // The blank start, the box and fourteen dots make sixteen pictures, and only the last
            // thirteen are kept.
            Assert.Equal(13, p.Run(() => Local().savedTextures.Count));
            // A stroke after two steps back keeps the picture shown and the new one: the redo branch is gone.
            p.Run(() => { newest = Local().savedTextures.Last(); return 0; });
            p.Run(() => { Local().Undo(); Local().Undo(); return 0; });
            s.ClickAt(p, "Canvas", 0.9f, 0.1f);
            Assert.Equal(2, p.Run(() => Local().savedTextures.Count));
            // Rows 115 and 12 are where clicks at 0.9 and 0.1 land on the 128-pixel canvas. After
            // two undos the picture shown holds 14 - 2 = 12 one-pixel dots in row 115, and the new
            // click adds one dot in row 12.
            Assert.Equal(12 + 1, p.Run(() => Game.Art(Local().textureNew)[115].Count(c => c == '#') + Game.Art(Local().textureNew)[12].Count(c => c == '#')));
            // The pictures dropped from the history are destroyed.
            Assert.True(p.Run(() => oldest == null && newest == null));
            // The bomb held down wipes once: the history holds the blank canvas alone.
            p.Run(() => Local().Type = BrushType.Bomb);
            // Four frames with the button held and the aim unchanged must clear the canvas only
            // once.
            Game.Drag(s, p, "Canvas", 0.5f, 0.5f, 0.5f, 0.5f);
            Assert.Equal(0, Game.Inked(p.Run(() => Game.Art(Local().textureNew))));
            Assert.Equal(1, p.Run(() => Local().savedTextures.Count));
        }
    }

    [Fact]
    public void MenuWidgetsShowTheFpsTabsLookAndLocalisedTitle()
    {
        using (Session s = Game.Start("painter", 1))
        {
            PlayerDomain p = s.Players[0];
            s.Run(1);
            // Asserts that one of the labels drawn through GUI after a second of running equals
            // this string exactly.
            Assert.Contains("FPS :10", p.Run(() => GUI.Labels.ToArray()));
            p.Click("Tab2");
            Assert.Equal("False True True", p.Run(() =>
            {
                ColorizeSelectPanel tabs = GameObject.Find("ColorizeSelectPanel").GetComponent<ColorizeSelectPanel>();
                // Tab2 should hide panel1, show panel2 and give bt2 the selected1 colour.
                return tabs.panel1.activeSelf + " " + tabs.panel2.activeSelf + " " + (tabs.bt2.color == tabs.selected1);
            }));
            Assert.Equal("Cap0 Hair0 Glasses0 skin0", p.Run(() =>
            {
                MenuMeshPlayer look = GameManager.singleton.mPlayerMenu;
                // Collects the names of the active cap, hair and glasses objects, then adds the
                // skin texture's name, so the expected string means exactly one of each is active
                // and all are the first.
                return string.Join(" ", look.capList.Concat(look.hairList).Concat(look.glassesList).Where(o => o.activeSelf).Select(o => o.name).ToArray()) + " " + look.skin.material.mainTexture.name;
            }));
            Assert.Equal("Menu", p.Run(() => GameObject.Find("Title").GetComponent<Text>().text));
        }
    }
}
