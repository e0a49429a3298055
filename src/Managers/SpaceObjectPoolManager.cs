/*
 * Declares a manager class with only an empty parameterless constructor. It holds no state and has
 * no behavior.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SpaceFighter4.Managers;
using SpaceFighter4.Entities;
using SpaceFighter4.Entities.Ships;
using Microsoft.Xna.Framework.Storage;

namespace SpaceFighter4.Managers
{
	public class SpaceObjectPoolManager
	{
		public SpaceObjectPoolManager()
		{
		}
	}
}
