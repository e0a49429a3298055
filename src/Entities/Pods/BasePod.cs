using Microsoft.Xna.Framework;
using SpaceFighter4.Entities.Ships;
using SpaceFighter4.GameModes;

namespace SpaceFighter4.Entities.Pods
{
    /// <summary>
    /// Base of every pod: collected, mounted on a ship, consumed or launched, then released to
    /// its pool.
    /// </summary>
    public class BasePod : Entity
    {
        #region Fields

        protected POD_TYPE mPodType;
        protected Arcade.ArcadeRound mRound;

        #endregion

        #region Properties

        public POD_TYPE PodType { get { return mPodType; } }
        public Matrix Offset { get; set; }
        public Ship TargetShip { get; protected set; }
        public bool IsCollectible { get; protected set; }
        public bool BeingConsumed { get; protected set; }

        #endregion

        #region Constructor

        public BasePod(int id, string texture, string normal, string glow, string model,
            float yaw, float roll, float pitch, float rotationRate, bool movable, bool customShader)
            : base(id, yaw, roll, pitch, rotationRate, movable, false, texture, normal, glow, model, customShader)
        {
            mEntityType = ENTITY_TYPE.Pod;
        }

        #endregion

        #region Methods

        public bool AttachedToShip()
        {
            return false;
        }

        public void SetParent(Ship ship)
        {
        }

        public void SetTarget(Ship ship)
        {
            TargetShip = ship;
        }

        public void SelfDestruct(bool explode)
        {
        }

        public void DetatchFromShip()
        {
        }

        public void Launch(Ship ship)
        {
        }

        public void ConsumePod(Ship ship, int amount)
        {
        }

        protected virtual void StartConsumableEffect(Ship affectedShip)
        {
        }

        protected virtual void StopConsumableEffect(Ship affectedShip)
        {
        }

        public override void Update(GameTime gameTime)
        {
        }

        #endregion
    }
}
