using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>Each machine's presentation pieces, seen acting as the machine loads and spins.</summary>
    public class PresentationTests
    {
        /// <summary>Keeps the name of each sound played from the next machine's entry on.</summary>
        static System.Action Keep(List<string> sounds) => () => AudioPlayer.instance.OnSoundPlay += p => sounds.Add(p.clipName);

        static SlotMachineModel Model => SlotMachine.instance._model;

        static GameObject Find(string path) => GameObject.Find(path);

        [Fact]
        public void ChinaSunsBackgroundsSpinEffectLaughingHeadWinFramesGongCometsAnticipationAndFreeSpinsTrigger() => Domain.Run(ChinaSunBody);

        static void ChinaSunBody()
        {
            var sounds = new List<string>();
            // The laughing head plays as the machine loads: its material set, its sparkles shown with it.
            using var game = Game.InMachine("ChinaSun", Keep(sounds), () =>
            {
                var head = Object.FindObjectOfType<SpineChangeMaterial>();
                return head != null && head.transform.Find("Sparkles").gameObject.activeSelf && head.GetComponent<MeshRenderer>().sharedMaterial.name == "laughing-head";
            });
            Transform machine = SlotMachine.instance.transform;
            Assert.True(machine.Find("bg").gameObject.activeSelf);
            Assert.False(machine.Find("fs_bg").gameObject.activeSelf);
            Assert.Contains("Wind", sounds);
            Assert.False(SliderFreeSpins.instance._go.activeSelf);

            // The first spin wins (three Tens, which bring no window): the spin effect shows while the reels spin,
            // and the pressed button glows for half a second.
            Game.StopReelsAt(Game.THREE_TENS);
            Transform glow = Find("SlotMachine(Clone)/SlotMachineUi(Clone)/SpinButton/Glow").transform;
            game.Run("hold SpinButton 0.1", "wait 0.2");
            Assert.True(glow.Find("Lit").gameObject.activeSelf);
            Assert.True(Find("SpinAnimation(Clone)").activeSelf);
            game.Run("wait 0.3");
            Assert.False(glow.Find("Lit").gameObject.activeSelf);
            Assert.True(glow.Find("Idle").gameObject.activeSelf);
            // The winning cells light up, and the winning symbols show framed in the machine's line colour.
            Color gold = SlotMachine.instance._themeConfig._customPaylinesColor;
            bool highlighted = false, framed = false;
            for (int i = 0; i < 12; i++)
            {
                game.Run("wait 0.5");
                highlighted |= PaylineController.instance._symbolHighlights.Any(h => h._go.activeSelf);
                framed |= Object.FindObjectsOfType<FrameAnimation>().Any(f => f.GetComponentInChildren<SpriteRenderer>().color == gold);
            }
            Assert.True(highlighted);
            Assert.True(framed);
            Assert.Null(Find("SpinAnimation(Clone)"));

            // Two Gongs: the last reel spins on with its anticipation shown, which goes as it stops; the frames went with the spin.
            Game.StopReelsAt(15, 9, 7, 30, 6);
            Transform lastReel = Find("SlotMachine(Clone)/Reels/ReelController - reel 4").transform;
            game.Run("key Space", "wait 0.5");
            Assert.Empty(Object.FindObjectsOfType<FrameAnimation>());
            bool anticipated = false;
            for (int i = 0; i < 10 && SlotMachine.instance._state != SlotMachine.State.Idle; i++)
            {
                game.Run("wait 0.5");
                anticipated |= lastReel.Find("Anticipation").gameObject.activeSelf;
            }
            Assert.True(anticipated);
            Assert.False(lastReel.Find("Anticipation").gameObject.activeSelf);
            game.Run("wait 3");

            // Three Gongs: they land with their comets exploding, the trigger effect plays with its sound, free spins swap
            // the background, and the Gongs' win lights them up in the line colour.
            Game.StopReelsAt(7, 8, 23, 30, 20);
            game.Run("key Space");
            bool triggered = false, exploded = false, lit = false;
            for (int i = 0; i < 12; i++)
            {
                game.Run("wait 0.5");
                var trigger = Find("FreeSpinsTrigger(Clone)");
                triggered |= trigger != null && trigger.GetComponentsInChildren<ParticleSystem>().All(p => p.startSize == 2);
                exploded |= Object.FindObjectsOfType<CometController>().Any(c => c._explosion.isPlaying);
            }
            Assert.True(triggered);
            Assert.True(exploded);
            game.Run("tap FreeSpinsStart(Clone)/Description", "tap FreeSpinsStart(Clone)/Start");
            for (int i = 0; i < 10 && !lit; i++)
            {
                game.Run("wait 0.1");
                lit |= Find("SlotMachine(Clone)/Paylines/ScatterHighlight(Clone)/Glow")?.GetComponent<SpriteRenderer>().color == gold;
            }
            Assert.True(lit);
            Assert.True(machine.Find("fs_bg").gameObject.activeSelf);
            Assert.False(machine.Find("bg").gameObject.activeSelf);
            Assert.Contains("FreeSpinsTrigger", sounds);
        }
    

        [Fact]
        public void CityLightsPiecesByGenerationAndAspectItsReelFrameLandingsAndSunLineSounds() => Domain.Run(CityLightsBody);

        static void CityLightsBody()
        {
            var sounds = new List<string>();
            using var game = Game.InMachine("CityLights", Keep(sounds));
            Transform stage = SlotMachine.instance._themeSpecificUIObject.transform;
            Assert.True(stage.Find("BbcSign").gameObject.activeSelf);
            Assert.False(stage.Find("VacationSign").gameObject.activeSelf);
            Assert.False(stage.Find("WideSkyline").gameObject.activeSelf);
            var skyline = stage.Find("Skyline").GetComponent<tk2dSlicedSprite>();
            Assert.Equal(1064, skyline.dimensions.x);
            Assert.Equal(-20, skyline.transform.localPosition.x);
            Assert.NotNull(SlotMachine.instance._reelsHolder.Find("ReelFrame(Clone)"));

            // Three Suns on the middle line, doubled, short of a big win: the Suns land animated, and the line's win and
            // its multiplier are voiced.
            var landed = new List<SymbolValue>();
            SymbolLandAnimation.instance.OnAnimationCreated += (anim, symbol) => landed.Add(symbol._SymbolValue);
            Game.StopReelsAt(0, 21, 12, 0, 0);
            game.SpinAndSettle();
            Assert.Contains(SymbolValue.Hi_Wild, landed);
            // Lanterns land unanimated unless they win free spins.
            Assert.Contains(Model._symbolCollectionManagerModel._finalBoard, reel => reel.Any(s => s._symbolValue == SymbolValue.Mid1));
            Assert.DoesNotContain(SymbolValue.Mid1, landed);
            Assert.Contains("SunLineWin", sounds);
            Assert.Contains("TwoTimes", sounds);

            // Three Lanterns, no Sun: the reels' stop voices one of the pack's exclamations.
            Game.StopReelsAt(15, 3, 18, 8, 25);
            game.SpinAndSettle();
            Assert.Contains(sounds, s => s.StartsWith("vo-"));
        }
    

        [Fact]
        public void JadeGardenPearlsSoundTheWayToTheBonusGame() => Domain.Run(JadeGardenBody);

        static void JadeGardenBody()
        {
            var sounds = new List<string>();
            using var game = Game.InMachine("JadeGarden", Keep(sounds));
            // Four pearls: two bonus plays (and no Koi turns a reel wild).
            SonicTuning.instance._firstWildStackChance = SonicTuning.instance._secondWildStackChance = 0;
            Game.StopReelsAt(6, 6, 6, 8, 0);
            game.Run("key Space", "wait 1");
            Assert.Equal(2, Model._currentSpinResultSummary._minigamePlays);
            for (int i = 0; i < 16 && !sounds.Contains("ToBonusGame"); i++)
            {
                game.Run("wait 0.5");
            }
            Assert.Contains("ToBonusGame", sounds);
        }

        [Fact]
        public void TheRunnersDebugSpringBoardBouncesItAndResetStopsIt() => Domain.Run(SpringBoardBody);

        static void SpringBoardBody()
        {
            using var game = Game.InMachine("JadeGarden");
            var runner = RunningAnimationController.instance;
            float ground = runner._runnerRoot.position.y;
            game.Run("tap DebugUI/SpringBoard", "wait 0.2");
            Assert.NotNull(Object.FindObjectOfType<SpringBoardController>());
            // The board scrolls in with the ground, bounces the runner as it passes and goes behind the barrier.
            bool jumped = false;
            for (int i = 0; i < 200 && Object.FindObjectOfType<SpringBoardController>() != null; i++)
            {
                game.Run("wait 0.2");
                jumped |= runner._runnerRoot.position.y > ground + 1;
            }
            Assert.True(jumped);
            Assert.Null(Object.FindObjectOfType<SpringBoardController>());

            game.Run("tap DebugUI/Reset", "wait 0.5");
            Assert.Equal(0f, runner._runner.GetFloat("Speed"));
        }

        [Fact]
        public void TheMetersMoveIntoTheMachineAndBackAndTheVipButtonHidesThere() => Domain.Run(LayoutBody);

        static void LayoutBody()
        {
            using var game = Game.InMachine("CityLights");
            Assert.Contains("SlotMachine(Clone)/SlotMachineUi(Clone)/slot-credit_balance-slotmachine/Credits/Text: ", game.Screen);
            Assert.Contains("SlotMachine(Clone)/SlotMachineUi(Clone)/slot-exp_manager-slotmachine/Xp/Level: 2", game.Screen);
            Assert.DoesNotContain("TopBar(Clone)/Vip/Level", game.Screen);
            Assert.DoesNotContain("Credits/Buy", game.Screen);
            Assert.Equal(new Color(1, 0.84f, 0, 1), GameObject.Find("SpinButton/Text").GetComponent<TextBoxProxy>().color);

            game.Run("key Escape", "wait 3");
            Assert.Contains("TopBar(Clone)/slot-credit_balance-lobby/Credits/Buy/Text: BUY", game.Screen);
            Assert.Contains("TopBar(Clone)/slot-exp_manager-lobby/Xp/Level: 2", game.Screen);
            Assert.Contains("TopBar(Clone)/Vip/Level: BRONZE", game.Screen);
            Assert.NotNull(GameObject.Find("TopBar(Clone)/slot-options-lobby/Options"));
        }
    }
}
