/*
 * Starts an Arcade game from the menu through the fixture, then checks score, target lock, camera
 * and barrel roll. All reads and writes of game state happen inside Run. Each test returns to the
 * menu when it finishes, so the next test in the shared collection starts there. Ship's private
 * cannon list is read by reflection, since no public member exposes it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using SpaceFighter4;
using SpaceFighter4.Entities;
using SpaceFighter4.Entities.Ships;
using SpaceFighter4.Managers;
using SpaceFighter4.Screens;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// J18, J19, J31, J44: the player's camera, maneuvers, kills and score, in an Arcade game
    /// started from the menu.
    /// </summary>
    [Collection("Game")]
    public class PlayerTests
    {
        private readonly GameFixture mFixture;

        public PlayerTests(GameFixture fixture)
        {
            mFixture = fixture;
        }

        /// <summary>
        /// Arcade from the menu, accepted on the loading screen once loaded; returns player one.
        /// </summary>
        private Player StartArcade()
        {
            mFixture.StartGame(0);
            // Once the game has started, player one is the first entry in the pool manager's
            // player list.
            return mFixture.Run(() => MasterPoolManager.mSelf.PlayerList[0]);
        }

        [Fact]
        public void KillByGeneralDamageCreditsThePlayerByClass()
        {
            Player player = StartArcade();
            mFixture.Run(() =>
            {
                MasterPoolManager.mSelf.SpawnEnemies(1, new Vector3(0, 0, -1000), EnemyClass.Heavy);
                AiShip enemy = MasterPoolManager.mSelf.EnemyShipPoolManager.ActiveEnemyShipList.Values.First();

                // Damage equal to the enemy's current shield strength takes it to zero, which must
                // count as the player's kill.
                enemy.ApplyGeneralDamage(enemy.ShieldStrength);
            });
            Assert.Equal(1, player.Kills);
            // One Heavy kill is expected to score 150.
            Assert.Equal(50 + 50 * 2, player.Score);

            // The pool hands the same ship out again: it fires from its model's one cannon only.
            int cannons = mFixture.Run(() =>
            {
                MasterPoolManager.mSelf.SpawnEnemies(1, new Vector3(0, 0, -1000), EnemyClass.Heavy);
                AiShip again = MasterPoolManager.mSelf.EnemyShipPoolManager.ActiveEnemyShipList.Values.First();
                // mCannonLocations is private; a count of one on the reused ship means its list
                // holds only its model's single cannon.
                return ((List<Matrix>)typeof(Ship).GetField("mCannonLocations", BindingFlags.NonPublic | BindingFlags.Instance)
                    .GetValue(again)).Count;
            });
            Assert.Equal(1, cannons);
            mFixture.ShowMenu();
        }

        /// <summary>
        /// J21: cycling targets with every enemy beyond lock range keeps the lock it has.
        /// </summary>
        [Fact]
        public void CyclingTargetsWithNoEnemyInRangeKeepsTheLock()
        {
            PlayerShip ship = StartArcade().PlayerShip;
            bool tips = Globals.mStorageManager.HelpTipsEnabled;
            AiShip target = mFixture.Run(() =>
            {
                Globals.mStorageManager.HelpTipsEnabled = false;
                // Both the spawn and the loop below put every active enemy 30000 units ahead,
                // which is taken to be beyond lock range.
                MasterPoolManager.mSelf.SpawnEnemies(1, ship.Position + ship.Direction * 30000, EnemyClass.Scout);
                foreach (AiShip enemy in MasterPoolManager.mSelf.EnemyShipPoolManager.ActiveEnemyShipList.Values)
                {
                    enemy.Position = ship.Position + ship.Direction * 30000;
                }
                // Targeting the nearest finds none in range; the lock is then set by hand.
                ship.TargetLock.TargetNearest(ship.Position, ship.Direction);
                ship.TargetLock.TargetShip = MasterPoolManager.mSelf.EnemyShipPoolManager.ActiveEnemyShipList.Values.First();
                return ship.TargetLock.TargetShip;
            });
            try
            {
                // R and F cycle targets in both directions; with no enemy in range, the locked
                // ship must not change.
                mFixture.Press(Keys.R);
                mFixture.Press(Keys.F);
                Assert.Same(target, mFixture.Run(() => ship.TargetLock.TargetShip));
            }
            finally
            {
                // Help tips were switched off for the test; the global setting is restored even if
                // an assertion fails.
                Globals.mStorageManager.HelpTipsEnabled = tips;
                mFixture.ShowMenu();
            }
        }

        [Fact]
        public void SwitchCameraMovesTheCameraIntoTheCockpit()
        {
            Player player = StartArcade();
            // The cockpit's world position comes from transforming its local offset by the ship's
            // world matrix.
            Func<float> fromCockpit = () => mFixture.Run(() => Vector3.Distance(player.CameraPosition,
                (player.PlayerShip.CockpitLocation * player.PlayerShip.World).Translation));
            // More than 50 units before V means the camera starts outside the cockpit; less than
            // 0.01 after V means it sits on it.
            Assert.True(fromCockpit() > 50f);

            mFixture.Press(Keys.V);
            Assert.True(fromCockpit() < 0.01f);
            mFixture.ShowMenu();
        }

        [Fact]
        public void BarrelRollRollsTheShipAndTheCameraFollowsAgainAfterIt()
        {
            PlayerShip ship = StartArcade().PlayerShip;

            // Z starts a left roll: the ship is maneuvering, its roll is negative, and thrust is
            // held at zero during it.
            mFixture.Press(Keys.Z);
            Assert.True(ship.IsManeuvering);
            Assert.Equal(PlayerShip.ManeuveringState.Maneuver.RollLeft, ship.ShipManeuver);
            Assert.True(ship.Roll < 0f);
            Assert.Equal(0f, ship.Thrust);

            // After 52 frames the roll has ended and the camera lerp factor is back at its
            // maximum, so the camera follows the ship again.
            mFixture.Frames(52);
            Assert.False(ship.IsManeuvering);
            Assert.Equal(Camera.CAM_LERP_MAX, Camera.mCamLerp);
            mFixture.ShowMenu();
        }
    }
}
