/*
 * An Entity subtype that adds nothing and passes its sprite texture and 3D model straight to the
 * base constructor.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Windows_Game_2010_01_23
{
	public class Character : Entity
	{
		public Character(Texture2D sprite_texture, Model3D model_3D)
			: base(sprite_texture, model_3D) { ; }
	}
}
