/*
 * A struct bundling a name, a mode string, an integer offset and two items, Main and Sub;
 * assigning it copies all five fields.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using NowherePatrol.Engine;
using NowherePatrol.Engine.masks;


namespace NowherePatrol.Entities
{
	public struct Character
	{
		public string Name;
		public string Mode;
		public int Offset;
		public Item Main;
		public Item Sub;
		public Character(string Name, string Mode, int Offset, Item Main, Item Sub)
		{
			this.Name = Name;
			this.Mode = Mode;
			this.Offset = Offset;
			this.Main = Main;
			this.Sub = Sub;
		}
		
	}
}
