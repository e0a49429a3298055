/*
 * Builds an Arcade world by constructing Arcade directly, then advances it by calling
 * MasterPoolManager.Update with a fixed 1/60 s step. This moves pods, ships, lasers and collisions
 * together without the screen loop. Helpers drop pods on the player's ship for the collision pass
 * to attach, spawn Heavy enemies at exact positions, and fire collected pods at a locked target.
 * Tests count updates until a pod dies, attaches or disables something, then check shields, thrust
 * and pool reuse. Until is the only place mTime advances, so game time keeps growing across a
 * test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using SpaceFighter4;
using SpaceFighter4.Entities;
using SpaceFighter4.Entities.BossSpaceStation;
using SpaceFighter4.Entities.Pods;
using SpaceFighter4.Entities.Ships;
using SpaceFighter4.GameModes;
using SpaceFighter4.Graphics;
using SpaceFighter4.Managers;
using SpaceFighter4.Screens;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Pods in an Arcade world built as the game builds it, run update by update through
    /// MasterPoolManager (the pods, the ships and the collision pass that joins them).
    /// </summary>
    [Collection("Game")]
    public class PodTests
    {
        /// <summary>
        /// One update's elapsed time, about 16.7 ms; 60 updates make one second of game time.
        /// </summary>
        private static readonly TimeSpan Step = TimeSpan.FromSeconds(1.0 / 60);

        private readonly GameFixture mFixture;
        /// <summary>
        /// Total game time, advanced by Step on each update; xunit makes a new instance per test,
        /// so each test starts it at zero.
        /// </summary>
        private TimeSpan mTime;

        public PodTests(GameFixture fixture)
        {
            mFixture = fixture;
        }

        private MasterPoolManager World { get { return MasterPoolManager.mSelf; } }
        private PlayerShip Ship { get { return World.PlayerList[0].PlayerShip; } }

        private void NewWorld()
        {
            Globals.mCurrentGameState = GameState.Arcade;
            // The Arcade object is not kept; the tests reach the world it builds through
            // MasterPoolManager.mSelf.
            new Arcade(1, "Models\\SkyBox", "Textures\\SkyBox");
        }

        /// <summary>
        /// Runs updates until the condition holds; false if it never did within max updates.
        /// </summary>
        private bool Until(Func<bool> done, int max = 600)
        {
            // The condition is checked before each update, so a condition already true costs no
            // update. With done always false, max sets the exact count, and Until(() => false, 60)
            // runs one second.
            for (int i = 0; i < max && !done(); i++)
            {
                mTime += Step;
                World.Update(new GameTime(mTime, Step));
            }
            // The condition is checked once more after the loop, so one that became true on the
            // last allowed update still reports true.
            return done();
        }

        private BasePod Spawn(POD_TYPE type, Vector3 position)
        {
            World.SpawnPodType(type, position);
            // The pod is taken as the last in PodList, whether it came new or was reused from the
            // pool.
            return World.PodList.Last();
        }

        /// <summary>
        /// A pod dropped on the player's ship, collected by the collision pass.
        /// </summary>
        private BasePod Collect(POD_TYPE type)
        {
            // Dropped at the ship's own position, it meets the ship in the collision pass; within
            // 120 updates it either attaches or dies, the latter when the slot is full.
            BasePod pod = Spawn(type, Ship.Position);
            Assert.True(Until(() => pod.AttachedToShip() || !pod.Alive, 120));
            return pod;
        }

        private AiShip Enemy(Vector3 position)
        {
            // SpawnNext takes the next id by ref and advances it; writing it back keeps ids unique
            // for the next spawn.
            int id = World.NextAvailableId;
            World.EnemyShipPoolManager.SpawnNext(position, ref id, EnemyClass.Heavy);
            World.NextAvailableId = id;
            // Several enemies can be active, so the new one is found by the exact position it was
            // given.
            return World.EnemyShipPoolManager.ActiveEnemyShipList.Values.First(s => s.Position == position);
        }

        private BasePod Fire(POD_TYPE type, AiShip target)
        {
            BasePod pod = Collect(type);
            // The lock is set just before firing, so the pod leaves with this target.
            Ship.TargetLock.TargetShip = target;
            Ship.FirePod(type);
            Assert.False(pod.AttachedToShip());
            return pod;
        }

        /// <summary>
        /// A player's laser fired from the point at towards the other.
        /// </summary>
        private Laser Shoot(Vector3 at, Vector3 towards)
        {
            // The laser starts at the translation of the given point and heads towards the other
            // point; the new laser is found by its start position.
            LaserPoolManager.SpawnNext(Matrix.CreateTranslation(at), Matrix.Identity, ENTITY_TYPE.PlayerShip, towards, Vector3.Zero);
            return World.LaserPoolManager.ActiveLaserList.Values.First(l => l.Position == at);
        }

        [Fact]
        public void CollectedPodsMountOnFreeBonesUntilTheSlotIsFull()
        {
            mFixture.Run(() =>
            {
                NewWorld();
                int max = Ship.MaxEnginePods;
                Assert.True(max > 0);
                List<Matrix> mounts = new List<Matrix>();
                for (int i = 1; i <= max; i++)
                {
                    BasePod pod = Collect(POD_TYPE.ENGINE);
                    Assert.True(pod.AttachedToShip());
                    // Each collected pod must take a mount offset that no earlier pod in this loop
                    // took.
                    Assert.DoesNotContain(pod.Offset, mounts);
                    mounts.Add(pod.Offset);
                    Assert.Equal(i, Ship.PodCountEngine);
                    Until(() => false, 1);
                    // After one update, the pod sits where its offset puts it in the ship's world.
                    Assert.Equal((pod.Offset * Ship.World).Translation, pod.Position);
                }

                // Once every slot is filled, a further engine pod is destroyed instead of mounted,
                // and the count stays at max.
                BasePod extra = Collect(POD_TYPE.ENGINE);
                Assert.False(extra.Alive);
                Assert.Equal(max, Ship.PodCountEngine);
            });
        }

        [Fact]
        public void ConsumedPodsLastTheirDurationAndAreUndoneExactly()
        {
            mFixture.Run(() =>
            {
                NewWorld();
                BasePod shield = Collect(POD_TYPE.SHIELD);
                // The shield is lowered to 5 so that consuming the pod visibly refills it to max.
                Ship.ShieldStrength = 5;
                Ship.ConsumePod(shield);
                Assert.Equal(Ship.MaxShieldStrength, Ship.ShieldStrength);
                Assert.True(Ship.IsInvincible && Ship.ShipShield.UsedPod);
                // While invincible, 50 damage leaves the shield at max.
                Ship.ApplyGeneralDamage(50);
                Assert.Equal(Ship.MaxShieldStrength, Ship.ShieldStrength);
                // The effect lasts as long as the pod lives, here within 600 updates (10 s); after
                // that, invincibility ends and the shield pod count is zero.
                Assert.True(Until(() => !shield.Alive, 600));
                Assert.False(Ship.IsInvincible);
                Assert.Equal(0, Ship.PodCountShield);

                BasePod engine = Collect(POD_TYPE.ENGINE);
                float thrust = Ship.MaxThrust;
                Ship.ConsumePod(engine);
                // Consuming the same pod a second time adds nothing: the boost is 1000 once, and
                // it is taken off exactly when the pod dies.
                Ship.ConsumePod(engine);
                Assert.Equal(thrust + 1000, Ship.MaxThrust);
                Assert.True(Until(() => !engine.Alive, 300));
                Assert.Equal(thrust, Ship.MaxThrust);
                Assert.False(Ship.SpeedBoost);
            });
        }

        [Fact]
        public void MissileFiredWithKeyHitsItsTargetForTen()
        {
            BasePod pod = null;
            AiShip target = null;
            mFixture.Run(() =>
            {
                NewWorld();
                pod = Collect(POD_TYPE.WEAPON);
                target = Enemy(Ship.Position + Ship.Direction * 400);
                Ship.TargetLock.TargetShip = target;
            });
            // Holding 3 fires through the real input path, so the game's input manager needs
            // StartUpdate to see a new frame before the update.
            mFixture.Hold(Keys.D3);
            mFixture.Run(() =>
            {
                Globals.mInputManager.StartUpdate();
                Until(() => false, 1);
                Assert.False(pod.AttachedToShip());
                // mMisslesEnRoute counts missiles heading for this target: 1 while this one flies,
                // 0 once it has hit.
                Assert.Equal(1, target.mMisslesEnRoute);
            });
            mFixture.Release(Keys.D3);
            mFixture.Run(() =>
            {
                Globals.mInputManager.StartUpdate();
                Assert.True(Until(() => !pod.Alive));
                // One missile hit takes 10 off the target's full shield.
                Assert.Equal(target.MaxShieldStrength - 10, target.ShieldStrength);
                Assert.Equal(0, target.mMisslesEnRoute);
            });
        }

        [Fact]
        public void TacticalPodsActOnEnemiesAroundTheirTarget()
        {
            mFixture.Run(() =>
            {
                NewWorld();
                Vector3 ahead = Ship.Position + Ship.Direction * 400;
                AiShip target = Enemy(ahead);
                // The target is 400 ahead. Near is 420 to its right, inside the nuke's 500. Far is
                // 1500 to its left, outside both the nuke's 500 and the immobilizer's 1000.
                AiShip near = Enemy(ahead + Ship.Right * 420);
                AiShip far = Enemy(ahead - Ship.Right * 1500);

                // Nuke: 60 at the centre falling linearly to 0 at 500, from where the pod burst.
                BasePod nuke = Fire(POD_TYPE.BIGBOMB, target);
                Assert.True(Until(() => !nuke.Alive));
                Assert.False(target.Alive);
                // Worked case: if the pod burst 100 units from near, the damage is (1 - 100/500) *
                // 60 = 48; Convert.ToInt32 rounds the result.
                int damage = Convert.ToInt32((1 - Vector3.Distance(near.Position, nuke.Position) / 500) * 60);
                // Damage between 1 and max - 1 means near was hit yet survived, so its remaining
                // shield can be compared.
                Assert.InRange(damage, 1, near.MaxShieldStrength - 1);
                Assert.Equal(near.MaxShieldStrength - damage, near.ShieldStrength);
                Assert.Equal(far.MaxShieldStrength, far.ShieldStrength);

                // Immobilizer: holds the ships within 1000 of where it arrived, then lets go.
                BasePod slow = Fire(POD_TYPE.SLOW, near);
                Assert.True(Until(() => near.Disabled));
                Assert.False(far.Disabled);
                // Up to 1100 updates are allowed for the hold to run out and the pod to die.
                Assert.True(Until(() => !slow.Alive, 1100));
                Assert.False(near.Disabled);

                // Taken again from its pool, it holds only the ships around its new target.
                Assert.Same(slow, Fire(POD_TYPE.SLOW, far));
                Assert.True(Until(() => far.Disabled));
                Assert.False(near.Disabled);

                // Gravity: pulls the ships around it towards its centre.
                AiShip pulled = Enemy(near.Position + Ship.Up * 600);
                BasePod gravity = Fire(POD_TYPE.GRAVITY, near);
                // The gravity pod stops being drawn once it has arrived; the gap is measured from
                // then.
                Assert.True(Until(() => !gravity.IsDrawn));
                float before = Vector3.Distance(pulled.Position, gravity.Position);
                Until(() => false, 60);
                // Over the next 60 updates (one second), the gap must shrink by more than 200.
                Assert.True(Vector3.Distance(pulled.Position, gravity.Position) < before - 200);

                // Destroyed before its time is up, it ends its effect: spawned again, it flies.
                gravity.SelfDestruct(true);
                // One update lets the pool take the pod back before it is spawned again.
                Until(() => false, 1);
                BasePod again = Spawn(POD_TYPE.GRAVITY, Ship.Position + Ship.Direction * 300);
                Assert.Same(gravity, again);
                Vector3 start = again.Position;
                Until(() => false, 5);
                Assert.NotEqual(start, again.Position);
            });
        }

        [Fact]
        public void PlayerLasersShootDownPodsAimedAtACapitalShipOnlyWhereTheyMeet()
        {
            mFixture.Run(() =>
            {
                NewWorld();
                // The capital ship is placed 3000 ahead, so the missile is still in flight when
                // the lasers are tested.
                World.SpawnCapitalShip(Ship.Position + Ship.Direction * 3000, Arcade.ArcadeRound.Round1, 1);
                BasePod missile = Fire(POD_TYPE.WEAPON, World.CapitalShip);

                // CheckCollision is called directly with no update in between: a laser starting 40
                // units to the side misses, and one starting on the missile hits.
                Assert.False(Shoot(missile.Position + Ship.Right * 40, missile.Position + Ship.Right * 1000).CheckCollision(missile));
                Assert.True(Shoot(missile.Position, missile.Position + Ship.Right * 1000).CheckCollision(missile));
            });
        }

        /// <summary>
        /// J40's core: an immobilizer on the lower pillar's weak point pushes it out and opens 20 s
        /// in which lasers on the weak point hurt it; a second one starts the 20 s again.
        /// </summary>
        [Fact]
        public void ImmobilizerOnTheCoresWeakPointOpensItToLasersForTwentySeconds()
        {
            mFixture.Run(() =>
            {
                NewWorld();
                SpaceStation station = World.SpaceStation;
                World.SpawnSpaceStation(Ship.Position + Ship.Direction * 1500, 1);
                // mLowerPillar is private, so it is read by reflection; the pillar is also the
                // immobilizer's target.
                StationPillar pillar = (StationPillar)typeof(SpaceStation)
                    .GetField("mLowerPillar", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(station);
                // As when the inner ring falls.
                typeof(SpaceStation).GetField("mCurrentPhase", BindingFlags.NonPublic | BindingFlags.Instance)
                    .SetValue(station, SpaceStationPhase.Core);
                pillar.EnableWeakPoint();
                pillar.MovePillar(1.0f, 150.0f);

                BasePod slow = Fire(POD_TYPE.SLOW, pillar);
                Assert.True(Until(() => !slow.Alive));
                // The disabled sprite from the first hold is kept, to be read after the second pod
                // arrives.
                AnimatedSprite held = pillar.DisabledSprite;
                // Two hundred updates, about 3.3 s, puts the lasers well inside the first 20 s
                // window.
                Until(() => false, 200);

                // A laser on the body only, then one on the weak point.
                int shield = pillar.ShieldStrength;
                // The body laser starts at the centre of the pillar's broad-phase box; each laser
                // is given 4 updates to hit and die.
                Laser body = Shoot((pillar.BroadPhaseBox.Min + pillar.BroadPhaseBox.Max) / 2, pillar.Position + Ship.Right * 5000);
                Assert.True(Until(() => !body.Alive, 4));
                Assert.Equal(shield, pillar.ShieldStrength);
                Laser weak = Shoot(pillar.WeakPoint.Center, pillar.Position + Ship.Right * 5000);
                Assert.True(Until(() => !weak.Alive, 4));
                Assert.Equal(shield - 1, pillar.ShieldStrength);

                // By the second pod's arrival about 15.5 s have passed since the first hold began.
                // The 600 updates (10 s) after it carry past the first window's end, so the hit
                // below counts only because the 20 s started again.
                Until(() => false, 720);
                slow = Fire(POD_TYPE.SLOW, pillar);
                Assert.True(Until(() => !slow.Alive));
                Assert.Equal(0, held.TotalFrames);
                Until(() => false, 600);
                weak = Shoot(pillar.WeakPoint.Center, pillar.Position + Ship.Right * 5000);
                Assert.True(Until(() => !weak.Alive, 4));
                Assert.Equal(shield - 2, pillar.ShieldStrength);
            });
        }

        [Fact]
        public void PodsThatSelfDestructReturnToTheirPool()
        {
            mFixture.Run(() =>
            {
                NewWorld();
                AiShip target = Enemy(Ship.Position + Ship.Direction * 3000);
                BasePod missile = Fire(POD_TYPE.WEAPON, target);
                // Destroying the target while the missile is still 3000 away makes the missile
                // self-destruct within 3 updates.
                target.ApplyGeneralDamage(1000);
                Assert.True(Until(() => !missile.Alive, 3));
                // One more update returns it to its pool.
                Until(() => false, 1);

                BasePod again = Spawn(POD_TYPE.WEAPON, Ship.Position);
                // The same object comes back collectible and drawn, and it attaches again like a
                // new pod.
                Assert.Same(missile, again);
                Assert.True(again.Alive && again.IsCollectible && again.IsDrawn);
                Assert.True(Until(() => again.AttachedToShip(), 120));
            });
        }
    }
}
