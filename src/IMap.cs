/*
 * A map that loads a tiled layout from an XML file, draws and updates itself, and handles
 * collisions. It keeps separate sets of intangible sprites, tangibles and entities. It exposes a
 * scene graph node and the rectangles of interest for a camera. Sprites are spawned and killed
 * through map names and local positions.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Windows_Game_2010_01_23
{
	public interface IMap
	{
		void LoadTiledMap(string xmlFilename, ContentManager content_manager);
		void Draw(SpriteBatch sprite_batch);
		void Update(GameTime gameTime);
		RectangleCollection get_rectangles_of_interest(Camera.Info camera);
		void handle_collisions();
		void add_intangible(Sprite intangible);
		void remove_intangible(Sprite intangible);
		void add_tangible(Tangible tangible);
		void remove_tangible(Tangible tangible);
		void add_entity(Entity entity);
		void remove_entity(Entity entity);
		SceneGraph.Node get_node();
		// For handling sprite spawning across multiple maps.
		string get_singleton_wrapped_map_name(Sprite sprite);
		Vector2 get_local_map_position(Sprite sprite);
		void mark_to_spawn(Sprite sprite, string singletonWrappedMapName, Vector2 localPos);
		void mark_to_kill(Sprite sprite);
	}
}
