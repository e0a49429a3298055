/*
 * Tracks the player's locked enemy, computes an aim-lead point for it, and draws lock brackets, a
 * lead marker and an arrow toward an off-screen target. Update merges live capital-ship turrets
 * into the enemy dictionary during arcade phase 3. It then places the crosshair along the player's
 * facing at the lead distance and snaps it onto the lead point when their screen projections are
 * close. Draw drops a dead or removed target and reacquires one, then solves for the intercept
 * time to set LeadTarget, which the next Update uses. TargetNearest and the two toggles keep
 * mShipsInRange sorted with ShipComparer and targetIndex pointing into it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using SpaceFighter4.Managers;
using SpaceFighter4.Entities;
using SpaceFighter4.Entities.Ships;

namespace SpaceFighter4.Graphics.UserInterface
{
	public class TargetLock
	{
		#region Variables

		Texture2D LockBracket;
		Texture2D LeadTexture;
		Texture2D TargetPointer;
		Vector2 PointerCenter;
		Vector2 ScreenCenter;
		float PointerRadius;

		// The locked Target
		AiShip mTargetShip;

		/// <summary>
		/// Read once at construction, so later viewport changes are not reflected in the off-screen
		/// test.
		/// </summary>
		Rectangle ScreenRect = Globals.mGraphicsDevice.Viewport.TitleSafeArea;
		List<AiShip> mShipsInRange = new List<AiShip>();
		List<AiShip> LockHistoryList = new List<AiShip>();
		Dictionary<int, AiShip> mEnemyShipList = new Dictionary<int, AiShip>();

		// Crosshair Variables
		public Vector3 LeadTarget = Vector3.Zero;
		public Vector3 mCrosshairVector = Vector3.Zero;
		Vector3 forward = Vector3.Zero;
		/// <summary>
		/// Ships at this distance or farther are left out of mShipsInRange by TargetNearest.
		/// </summary>
		private const float MaxLockDistance = 25000.0f;
		Vector2 pointerPos;
		Vector3 leadPos;

		/// <summary>
		/// Position of mTargetShip in mShipsInRange. The toggles step it and wrap it at either end.
		/// </summary>
		public int targetIndex;




		public List<AiShip> ShipsInRange
		{
			set { mShipsInRange = value; }
			get { return mShipsInRange; }
		}

		public AiShip TargetShip
		{
			set { mTargetShip = value; }
			get { return mTargetShip; }
		}
		public bool Snapped { get; set; }
		#endregion

		#region Public Members
		public TargetLock(ContentManager Content)
		{
			LockBracket = Content.Load<Texture2D>(@"HUD\Targeting\TargetBrackets");
			LeadTexture = Content.Load<Texture2D>(@"HUD\Targeting\LeadIndicator");
			TargetPointer = Content.Load<Texture2D>(@"HUD\Targeting\TurnIndicator");
			mTargetShip = null;
			PointerCenter = new Vector2(TargetPointer.Width / 2, TargetPointer.Height / 2);
			ScreenCenter = new Vector2(Globals.mGraphicsDevice.Viewport.TitleSafeArea.Center.X, Globals.mGraphicsDevice.Viewport.TitleSafeArea.Center.Y);
			// For a 1152x648 safe area the radius is 1296 minus the texture width. Drawn at scale
			// 0.25, the arrow therefore sits about a quarter of that distance from the screen
			// center.
			PointerRadius = Math.Min(Globals.mGraphicsDevice.Viewport.TitleSafeArea.Width, Globals.mGraphicsDevice.Viewport.TitleSafeArea.Height) * 2 - TargetPointer.Width;
			// The origin lies far to the left of the texture, so rotating around ScreenCenter
			// swings the arrow in a circle around the center instead of spinning it in place.
			pointerPos = new Vector2(-PointerRadius, PointerCenter.Y);

		}
		public void Update(Dictionary<int, AiShip> enemyShipList, Matrix rotation, Vector3 playerPos, out Rectangle crosshairRect)
		{
			mEnemyShipList = enemyShipList;

			// Alive turrets are added to the same dictionary the caller passed in. Dictionary.Add
			// throws on a duplicate key, so that dictionary must not already hold these turret
			// ids.
			if (MasterPoolManager.mSelf.CapitalShip != null && GameModes.Arcade.mPhase == GameModes.Arcade.ArcadePhase.Phase3)
			{
				List<Turret> turretList = MasterPoolManager.mSelf.CapitalShip.TurretList;
				if (turretList.Count > 0)
				{
					if (Globals.mTipDictionary.ContainsKey("Turret"))
					{
						if (Globals.mStorageManager.HelpTipsEnabled)
						{
							Globals.tipKey = "Turret";
							Globals.tipPause = true;
						}
					}
				}
				foreach (Turret turret in turretList)
					if (turret.Alive)
						mEnemyShipList.Add(turret.mId, (AiShip)turret);
			}

			// If no ship is targeted, the forward distance remains the single constant
			forward.Z = mTargetShip == null ? -1000 : -Vector3.Distance(LeadTarget, playerPos);

			// Adjust the lead target crosshair relative to the player.
			mCrosshairVector = playerPos + Vector3.TransformNormal(forward, rotation);

			Vector3 crosspoint;

			#region Simulated Collision from 2D representation of 3D space.
			// Viewport.Project gives screen X and Y plus a depth in Z. Throughout this class, Z
			// below 1 is treated as in front of the camera.
			crosspoint = Globals.mGraphicsDevice.Viewport.Project(mCrosshairVector, Globals.mProjection, Globals.mView, Matrix.Identity);
			leadPos = Globals.mGraphicsDevice.Viewport.Project(LeadTarget, Globals.mProjection, Globals.mView, Matrix.Identity);

			// The snap needs a target, a lead point in front of the camera, and the crosshair
			// within 75 pixels of the lead point on screen. When all three hold, the crosshair
			// jumps onto the lead point and the "Target Lock" help tip is raised if tips are on.
			if (leadPos.Z < 1 && (crosspoint - leadPos).Length() < 75.0f && mTargetShip != null)
			{
				mCrosshairVector = LeadTarget;
				crosspoint = leadPos;
				Snapped = true;
				if (Globals.mTipDictionary.ContainsKey("Target Lock"))
				{
					if (Globals.mStorageManager.HelpTipsEnabled)
					{
						Globals.tipKey = "Target Lock";
						Globals.tipPause = true;
					}
				}
			}
			else
				Snapped = false;
			#endregion

			// The 100x100 rectangle has its top-left corner at the crosshair point, not its
			// center.
			crosshairRect = new Rectangle((int)crosspoint.X, (int)crosspoint.Y, 100, 100);
		}
		public void Draw(SpriteBatch spriteBatch, Vector3 playerPos, Vector3 playerVel)
		{
			if (mTargetShip != null)
			{
				// A target that has died or left the enemy dictionary is unflagged and replaced.
				// If nothing is in range, Draw returns without drawing.
				if (!mTargetShip.Alive || !mEnemyShipList.ContainsKey(mTargetShip.ShipId))
				{
					mTargetShip.IsTargeted = false;
					mTargetShip = null;
					TargetNearest(playerPos, Vector3.Normalize(playerVel));
					if (mTargetShip == null)
						return;
				}

				// Start of lead computations
				Vector3 relativeDist = playerPos - mTargetShip.Position;
				// This sets up a quadratic in time for a shot moving at 1000 plus the player's
				// speed. For example, with both ships still and 2000 units apart: a = -1e6, b = 0,
				// c = 4e6, sqrt(dsc) = 4e6, time = 4e6 / -2e6 = -2. Its absolute value, 2 seconds,
				// is used. a is 0 only when the target's speed equals the shot speed.
				float a = mTargetShip.Velocity.LengthSquared() - ((1000 + playerVel.Length()) * (1000 + playerVel.Length()));
				float b = 2 * Vector3.Dot(mTargetShip.Velocity, relativeDist);
				float c = relativeDist.LengthSquared();
				float dsc = Math.Abs(b * b - 4 * a * c);
				float time;


				// Ship is not too slow to lead
				if (a != 0 && dsc >= 0)
				{
					// Pull the time for when the projectile will hit the projected point of the target.
					time = (-b + (float)Math.Sqrt(dsc)) / (2 * a);

					// Set lead target
					LeadTarget = mTargetShip.TargetPosition + mTargetShip.Velocity * (Math.Abs(time));

					/* Begin Pointer To Target Arrow */
					Vector3 targetPosition = Globals.mGraphicsDevice.Viewport.Project(mTargetShip.TargetPosition, Globals.mProjection, Globals.mView, Matrix.Identity);

					// The arrow is drawn when the target projects outside the title-safe rectangle
					// or lies behind the camera.
					if (!ScreenRect.Contains(new Point((int)targetPosition.X, (int)targetPosition.Y)) || targetPosition.Z >= 1)
					{
						Vector2 v = Vector2.Normalize(new Vector2(targetPosition.X, targetPosition.Y) - ScreenCenter);
						// Acos gives 0 to pi from the X component. For points above center
						// (negative Y, since screen Y points down), the angle becomes 2pi minus
						// itself. For example, straight up gives pi/2, which becomes 3pi/2.
						float angle = (float)Math.Acos(v.X);

						if (v.Y < 0)
							angle += (MathHelper.Pi - angle) * 2;

						// A point behind the camera projects mirrored through the center, so the
						// arrow is turned half a circle to point back toward it.
						angle += targetPosition.Z >= 1 ? MathHelper.Pi : 0;

						spriteBatch.Draw(TargetPointer, ScreenCenter, null, Color.White, angle, pointerPos, 0.25f, SpriteEffects.None, 0);
					}

					if (targetPosition.Z < 1)
					{
						int reticuleSize = 50;
						// Both reticules are 50x50 and centered on their projections. leadPos
						// comes from the last Update, so the lead marker trails the bracket by one
						// frame.
						Rectangle leadRect = new Rectangle((int)leadPos.X - reticuleSize / 2, (int)leadPos.Y - reticuleSize / 2, reticuleSize, reticuleSize);
						Rectangle targetRect = new Rectangle((int)targetPosition.X - reticuleSize / 2, (int)targetPosition.Y - reticuleSize / 2, reticuleSize, reticuleSize);

						spriteBatch.Draw(LeadTexture, leadRect, Color.White);
						spriteBatch.Draw(LockBracket, targetRect, Color.White);
					}
					/* End Lead Position Sprite */
				}
			}
			else if (mEnemyShipList.Count > 0)
			{
				// With no lock but enemies present, a target is acquired here, and it is drawn
				// from the next frame on.
				TargetNearest(playerPos, Vector3.Normalize(playerVel));
			}
		}
		/// <summary>
		/// Rebuilds mShipsInRange from the alive ships closer than MaxLockDistance and sorts them
		/// so the ship nearest the player's heading comes first. It locks that ship. When none
		/// qualify, mTargetShip is left as it was.
		/// </summary>
		public void TargetNearest(Vector3 playerPos, Vector3 playerDir)
		{
			mShipsInRange.Clear();
			// An emptied list has no index past its start.
			targetIndex = 0;

			foreach (KeyValuePair<int, AiShip> entry in mEnemyShipList)
			{
				AiShip ship = entry.Value;

				if (ship.Alive)
				{
					float distance = Vector3.Distance(ship.Position, playerPos);
					if (distance < MaxLockDistance)
						mShipsInRange.Add(ship);
				}
			}

			if (mShipsInRange.Count > 0)
			{
				sortShips(mShipsInRange, playerPos, playerDir);

				mTargetShip = mShipsInRange[0];
				if (mTargetShip == null)
					return;
				targetIndex = 0;
				mTargetShip.IsTargeted = true;
			}
		}

		public void sortShips(List<AiShip> enemyShipList, Vector3 playerPos, Vector3 playerDir)
		{
			// Sorts the given list in place, so passing mShipsInRange reorders the list that
			// targetIndex indexes.
			enemyShipList.Sort(new ShipComparer(playerPos, playerDir));
		}

		/// <summary>
		/// Steps one place toward the end of the sorted order that is farther from the nose,
		/// wrapping from the first entry to the last. Before wrapping, it rebuilds the list when
		/// the dictionary holds more ships than the list.
		/// </summary>
		public void ToggleLockLeft(Vector3 playerPos, Vector3 playerDir)
		{
			if (mTargetShip != null)
			{
				if (targetIndex <= 0)
				{
					if (mShipsInRange.Count < mEnemyShipList.Count)
						TargetNearest(playerPos, playerDir);
					// With no enemy in range the current target is kept.
					if (mShipsInRange.Count == 0)
						return;
					// Setting the index to Count lets the pre-decrement land on the last entry.
					// With 3 ships, index 0 becomes 3 and then 2.
					targetIndex = mShipsInRange.Count;
				}
				mTargetShip.IsTargeted = false;
				mTargetShip = mShipsInRange[--targetIndex];
				mTargetShip.IsTargeted = true;
			}
			else
				TargetNearest(playerPos, playerDir);
		}

		/// <summary>
		/// Steps one place toward the ship least off the nose's angle, wrapping from the last entry
		/// to the first, with the same rebuild check as ToggleLockLeft.
		/// </summary>
		public void ToggleLockRight(Vector3 playerPos, Vector3 playerDir)
		{
			if (mTargetShip != null)
			{
				if (targetIndex >= mShipsInRange.Count - 1)
				{
					if (mShipsInRange.Count < mEnemyShipList.Count)
						TargetNearest(playerPos, playerDir);
					// With no enemy in range the current target is kept.
					if (mShipsInRange.Count == 0)
						return;
					// Setting the index to -1 lets the pre-increment land on index 0. With 3
					// ships, index 2 becomes -1 and then 0.
					targetIndex = -1;
				}
				mTargetShip.IsTargeted = false;
				mTargetShip = mShipsInRange[++targetIndex];
				mTargetShip.IsTargeted = true;
			}
			else
				TargetNearest(playerPos, playerDir);
		}
		#endregion
	}

	/// <summary>
	/// Orders ships by the cosine between the player's direction and the direction to each ship.
	/// Comparing the second ship against the first sorts in descending order, so a ship dead ahead
	/// (1) comes before one behind (-1).
	/// </summary>
	class ShipComparer : IComparer<AiShip>
	{
		Vector3 playerPos, playerDir;
		public ShipComparer(Vector3 pos, Vector3 dir)
		{
			playerPos = pos;
			playerDir = dir;
		}
		public int Compare(AiShip ship1, AiShip ship2)
		{
			// If either ship is null, the result stays 1.
			int result = 1;
			if (ship1 != null && ship2 != null)
			{
				float firstAngle = Vector3.Dot(Vector3.Normalize(ship1.TargetPosition - playerPos), playerDir);
				result = Vector3.Dot(Vector3.Normalize(ship2.TargetPosition - playerPos), playerDir).CompareTo(firstAngle);
			}
			return result;
		}
	}
}
