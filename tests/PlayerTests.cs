using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using SpaceFighter4;
using SpaceFighter4.Entities;
using SpaceFighter4.Entities.Ships;
using SpaceFighter4.GameModes;
using SpaceFighter4.Managers;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// J18, J19, J31, J44: the player's camera, maneuvers, kills and score, in an Arcade game built
    /// as the game screen builds it (the mode's pool manager builds the player).
    /// </summary>
    [Collection("Game")]
    public class PlayerTests
    {
        private static readonly GameTime mFrame = new GameTime(TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(1.0 / 60));
        private readonly GameFixture mFixture;

        public PlayerTests(GameFixture fixture)
        {
            mFixture = fixture;
        }

        private GameMode StartArcade()
        {
            return mFixture.Run(() => (GameMode)new Arcade(1, "Models\\SkyBox", "Textures\\SkyBox"));
        }

        /// <summary>
        /// Holds the keys for one game frame, so the input manager reads them, and updates the mode
        /// once in that frame.
        /// </summary>
        private void UpdateHolding(GameMode mode, params Keys[] keys)
        {
            mFixture.Hold(keys);
            mFixture.Frames(1);
            mFixture.Run(() => mode.Update(mFrame));
            mFixture.Release(keys);
            mFixture.Frames(1);
        }

        [Fact]
        public void KillByGeneralDamageCreditsThePlayerByClass()
        {
            StartArcade();
            mFixture.Run(() =>
            {
                MasterPoolManager pool = MasterPoolManager.mSelf;
                pool.SpawnEnemies(1, new Vector3(0, 0, -1000), EnemyClass.Heavy);
                AiShip enemy = pool.EnemyShipPoolManager.ActiveEnemyShipList.Values.First();

                enemy.ApplyGeneralDamage(enemy.ShieldStrength);

                Player player = pool.PlayerList[0];
                Assert.Equal(1, player.Kills);
                Assert.Equal(50 + 50 * 2, player.Score);
            });
        }

        [Fact]
        public void SwitchCameraMovesTheCameraIntoTheCockpit()
        {
            GameMode mode = StartArcade();
            Player player = mFixture.Run(() => MasterPoolManager.mSelf.PlayerList[0]);
            Func<float> fromCockpit = () => mFixture.Run(() => Vector3.Distance(player.CameraPosition,
                (player.PlayerShip.CockpitLocation * player.PlayerShip.World).Translation));

            UpdateHolding(mode);
            Assert.True(fromCockpit() > 50f);

            UpdateHolding(mode, Keys.V);
            Assert.True(fromCockpit() < 0.01f);
        }

        [Fact]
        public void BarrelRollRollsTheShipAndTheCameraFollowsAgainAfterIt()
        {
            GameMode mode = StartArcade();
            PlayerShip ship = mFixture.Run(() => MasterPoolManager.mSelf.PlayerList[0].PlayerShip);

            UpdateHolding(mode, Keys.Z);
            Assert.True(ship.IsManeuvering);
            Assert.Equal(PlayerShip.ManeuveringState.Maneuver.RollLeft, ship.ShipManeuver);

            UpdateHolding(mode);
            Assert.True(ship.Roll < 0f);
            Assert.Equal(0f, ship.Thrust);

            mFixture.Run(() =>
            {
                for (int i = 0; i < 50; i++)
                {
                    mode.Update(mFrame);
                }
            });
            Assert.False(ship.IsManeuvering);
            Assert.Equal(Camera.CAM_LERP_MAX, Camera.mCamLerp);
        }
    }
}
