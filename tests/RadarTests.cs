/*
 * Builds a Radar inside the game's run context and asks PlaceBlip about three enemies around a
 * player rotated a quarter turn about Y, so the player faces -X. The return value says whether the
 * enemy gets a blip at all. The front output says which of the two discs shows it.
 */
using Microsoft.Xna.Framework;
using SpaceFighter4;
using SpaceFighter4.Graphics.UserInterface;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// J33: which radar disc an enemy's blip lands on, for a player turned to face -X.
    /// </summary>
    [Collection("Game")]
    public class RadarTests
    {
        private readonly GameFixture mFixture;

        public RadarTests(GameFixture fixture)
        {
            mFixture = fixture;
        }

        [Fact]
        public void EnemyAheadShowsFrontBehindShowsRearBeyondRangeNeither()
        {
            mFixture.Run(() =>
            {
                Radar radar = new Radar(Globals.mContentManager, new PauseDisplay(Globals.mContentManager));
                Vector3 player = new Vector3(100, 200, 300);
                Matrix rotation = Matrix.CreateRotationY(MathHelper.PiOver2);
                bool front;
                Vector2 position;

                // An offset of -1000 on X lies ahead of a player facing -X, so the blip is on the
                // front disc; +1000 lies behind and goes on the rear disc.
                Assert.True(radar.PlaceBlip(player, rotation, player + new Vector3(-1000, 300, 200), out front, out position));
                Assert.True(front);
                Assert.True(radar.PlaceBlip(player, rotation, player + new Vector3(1000, -300, 200), out front, out position));
                Assert.False(front);
                // An enemy 3000 straight ahead is beyond range, so no blip is placed.
                Assert.False(radar.PlaceBlip(player, rotation, player + new Vector3(-3000, 0, 0), out front, out position));
            });
        }
    }
}
