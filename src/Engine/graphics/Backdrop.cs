/*
 * An Image from a texture and optional clip, adding no behaviour.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace NowherePatrol.Engine.graphics {
	public class Backdrop : Image {

		public Backdrop(Texture2D source, Rectangle? clippingRect = null) : base(source, clippingRect) { }
	}
}
