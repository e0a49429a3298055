using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using SpaceFighter4;
using SpaceFighter4.Entities.BossSpaceStation;
using SpaceFighter4.Entities.Ships;
using SpaceFighter4.GameModes;
using SpaceFighter4.Managers;
using SpaceFighter4.Screens;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// J38-J40, J42: the Arcade rounds and the Survival waves as GameScreen runs them.
    /// </summary>
    [Collection("Game")]
    public class GameModesTests : IDisposable
    {
        private readonly GameFixture mGame;
        private readonly bool mTips;

        /// <summary>
        /// Help tips are off, so none holds the game while the test runs it.
        /// </summary>
        public GameModesTests(GameFixture game)
        {
            mGame = game;
            mTips = Globals.mStorageManager.HelpTipsEnabled;
            Globals.mStorageManager.HelpTipsEnabled = false;
        }

        public void Dispose()
        {
            Globals.mStorageManager.HelpTipsEnabled = mTips;
            mGame.ShowMenu();
        }

        /// <summary>
        /// Each round's capital ship comes when its first phase runs out and fights in the third;
        /// its death brings the next round, and after the third the space station.
        /// </summary>
        [Fact]
        public void EachRoundsCapitalShipThenTheStation()
        {
            TimeSpan[] limits = { Arcade.mR1P1TimeLimit, Arcade.mR2P1TimeLimit, Arcade.mR3P1TimeLimit };
            mGame.StartGame(0);
            mGame.Run(() => MasterPoolManager.mSelf.PlayerList[0].PlayerShip.IsInvincible = true);
            for (int round = 0; round < 3; round++)
            {
                Assert.Equal((Arcade.ArcadeRound)round, Arcade.mRound);
                // The round's "ROUND n" and "READY?" titles go by first, as they do in play.
                mGame.Frames(300, false);
                mGame.Run(() => Arcade.mPhaseTimer = limits[round] + TimeSpan.FromSeconds(1));
                mGame.Frames(2);
                CapitalShips cap = MasterPoolManager.mSelf.CapitalShip;
                Assert.True(cap.Alive);
                Assert.Equal(round == 2, cap is CapitalShipRound3);

                // As when its escorts are down: the fight, drawn, with the boss music.
                mGame.Run(() => Arcade.mPhase = Arcade.ArcadePhase.Phase3);
                mGame.Frames(30);
                Assert.Equal("SpaceIdea3", Globals.mAudioManager.CurrentSong);

                mGame.Run(() => cap.ApplyGeneralDamage(cap.ShieldStrength));
                for (int i = 0; i < 1200 && Arcade.mRound == (Arcade.ArcadeRound)round; i++)
                {
                    mGame.Frames(1, false);
                }
                Assert.False(cap.Alive);
            }
            Assert.Equal(Arcade.ArcadeRound.Round4, Arcade.mRound);
            Assert.True(MasterPoolManager.mSelf.SpaceStation.Alive);
            mGame.Frames(30);
            Assert.True(MasterPoolManager.mSelf.SpaceStation.Alive);
        }

        /// <summary>
        /// The game runs on under the high-score table, so a wreck far past the boundary still
        /// gets the next wave: placed inside the play area, without hanging the update.
        /// </summary>
        [Fact]
        public async Task AWaveIsPlacedInsideThePlayAreaWhenTheWreckIsFarBeyondIt()
        {
            mGame.StartGame(0);
            Dictionary<int, AiShip> enemies = MasterPoolManager.mSelf.EnemyShipPoolManager.ActiveEnemyShipList;
            PlayerShip ship = MasterPoolManager.mSelf.PlayerList[0].PlayerShip;
            mGame.Run(() =>
            {
                foreach (AiShip enemy in new List<AiShip>(enemies.Values))
                {
                    enemy.ApplyGeneralDamage(enemy.ShieldStrength);
                }
                ship.Position = new Vector3(6000f, 0f, 0f);
                ship.ApplyGeneralDamage(100000);
            });
            mGame.Frames(2, false);
            Assert.IsType<HighScoreScreen>(mGame.Run(() => mGame.TopScreen));

            mGame.Run(() => Arcade.mPhaseTimer = TimeSpan.FromSeconds(Arcade.INTERVAL - 0.01));
            Task frames = Task.Run(() => mGame.Frames(2, false));
            bool returned = await Task.WhenAny(frames, Task.Delay(TimeSpan.FromSeconds(20))) == frames;
            if (!returned)
            {
                // Frees a hung placement loop, so the tests after this one can run.
                ship.Position = Vector3.Zero;
                await frames;
            }
            Assert.True(returned);
            Assert.NotEmpty(enemies);
            // The squad's leader stands on the spot picked; its wingmen are offset from it.
            Assert.True(mGame.Run(() => enemies.Values.Min(e => e.Position.LengthSquared())) <= 22000000f);
        }

        [Fact]
        public void SurvivalSendsAWaveWheneverNoEnemyIsLeft()
        {
            Guide.SimulateTrialMode = false;
            try
            {
                mGame.StartGame(1);
            }
            finally
            {
                Guide.SimulateTrialMode = true;
            }
            Dictionary<int, AiShip> enemies = MasterPoolManager.mSelf.EnemyShipPoolManager.ActiveEnemyShipList;
            Assert.NotEmpty(enemies);

            mGame.Run(() =>
            {
                foreach (AiShip enemy in new List<AiShip>(enemies.Values))
                {
                    enemy.ApplyGeneralDamage(enemy.ShieldStrength);
                }
            });
            Assert.Empty(enemies);
            Assert.True(MasterPoolManager.mSelf.PlayerList[0].Kills > 0);

            // Sooner than the 5 s between waves.
            for (int i = 0; i < 120 && enemies.Count == 0; i++)
            {
                mGame.Frames(1, false);
            }
            Assert.NotEmpty(enemies);

            // From 300 s on, Commanders are among the classes a wave can be.
            GameMode survival = mGame.Run(() => (GameMode)typeof(GameScreen)
                .GetField("mGameMode", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(mGame.TopScreen));
            FieldInfo elapsed = typeof(GameMode).GetField("elapsedGameTime", BindingFlags.NonPublic | BindingFlags.Instance);
            mGame.Run(() => elapsed.SetValue(survival, TimeSpan.FromSeconds(301)));
            HashSet<EnemyClass> classes = new HashSet<EnemyClass>();
            for (int wave = 0; wave < 63; wave++)
            {
                if (wave == 60)
                {
                    // From 400 s on, every wave raises the difficulty, and the classes' own shields
                    // are scaled by it.
                    mGame.Run(() => elapsed.SetValue(survival, TimeSpan.FromSeconds(401)));
                }
                mGame.Run(() =>
                {
                    foreach (AiShip enemy in new List<AiShip>(enemies.Values))
                    {
                        enemy.ApplyGeneralDamage(enemy.ShieldStrength);
                    }
                });
                mGame.Frames(1, false);
                classes.UnionWith(mGame.Run(() => enemies.Values.Select(e => e.Class).ToList()));
            }
            Assert.Contains(EnemyClass.Commander, classes);
            Assert.Equal(7, survival.mDifficulty);
            Assert.All(enemies.Values, e => Assert.Equal(new[] { 4, 8, 16, 12 }[(int)e.Class] * 7, e.MaxShieldStrength));
        }

        /// <summary>
        /// Each loop spawns the destroyed capital ship and station again at the next difficulty:
        /// their shields are their own times that difficulty.
        /// </summary>
        [Fact]
        public void BossesSpawnedAgainScaleTheirOwnShieldsByTheDifficulty()
        {
            mGame.Run(() =>
            {
                Globals.mCurrentGameState = GameState.Arcade;
                new Arcade(1, "Models\\SkyBox", "Textures\\SkyBox");
                SpaceStation station = MasterPoolManager.mSelf.SpaceStation;
                Func<string, object> piece = name => typeof(SpaceStation)
                    .GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(station);
                List<RingSection> sections = ((StationRing)piece("mOuterRing")).Sections
                    .Concat(((StationRing)piece("mInnerRing")).Sections).ToList();
                MethodInfo damage = typeof(RingSection).GetMethod("ApplyDamage", BindingFlags.NonPublic | BindingFlags.Instance);
                for (int difficulty = 1; difficulty <= 3; difficulty++)
                {
                    if (difficulty > 1)
                    {
                        MasterPoolManager.mSelf.ResetCapShipOne(difficulty);
                    }
                    MasterPoolManager.mSelf.SpawnCapitalShip(new Vector3(0, 0, 2000), Arcade.ArcadeRound.Round1, difficulty);
                    // Each section dies, as through its weak point, before the next spawn.
                    sections.ForEach(section => damage.Invoke(section, new object[] { 100000 }));
                    MasterPoolManager.mSelf.SpawnSpaceStation(new Vector3(0, 0, -2000), difficulty);
                }
                Assert.Equal(2000 * 3, MasterPoolManager.mSelf.CapitalShip.MaxShieldStrength);
                Assert.All(sections, section => Assert.Equal(3000 * 3, section.MaxShieldStrength));
                Assert.Equal(3000 * 3, ((StationPillar)piece("mLowerPillar")).MaxShieldStrength);
            });
        }
    }
}
