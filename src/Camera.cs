/*
 * Computes a 2D camera that keeps a pivot object on screen and, where it can, zooms and shifts the
 * view so nearby objects of interest fit beside it. Camera.Info holds the camera state as a screen
 * offset, a zoom ratio and a padding shift. It maps world positions to screen positions and back,
 * clips source rectangles and draws sprites through a SpriteBatch. get_info builds a target camera
 * from a sprite or a rectangle, and get_next_camera moves from the previous camera toward that
 * target by a limited step per call. Small helpers flatten 3D positions to 2D and order them front
 * to back.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Windows_Game_2010_01_23
{
	public static class Camera
	{
		/// <summary>
		/// Mutable camera state. A world point maps to the screen as (world - screen_position +
		/// padding_shift) * zoom. For example, with screen_position (100,50), padding (10,10) and
		/// zoom 2, world (120,60) becomes (30,20)*2 = (60,40).
		/// </summary>
		public class Info
		{
			//
			// [Private variable]
			//
			private Vector2 m_screen_position  = Vector2.Zero;
			/// <summary>
			/// Starts at 1. The inverse transform and get_viewable_region divide by it, so a zoom
			/// of 0 would give infinite results.
			/// </summary>
			private float	m_zoom_ratio 			 = 1f;
			/// <summary>
			/// Measured in world units and added before the zoom is applied, so on screen it
			/// becomes padding_shift * zoom pixels.
			/// </summary>
			private Vector2 m_padding_shift 	 = Vector2.Zero;


			/// <summary>
			/// Shifts the camera by a world-space offset; the zoom and padding are left as they
			/// are.
			/// </summary>
			public void move(Vector2 vec)
			{
				this.m_screen_position += vec;
			}

			public Vector2 get_screen_position() {
				return this.m_screen_position;
			}
			public float get_zoom_ratio() {
				return this.m_zoom_ratio;
			}
			public Vector2 get_padding_shift() {
				return this.m_padding_shift;
			}
			public void set_screen_position(Vector2 position) {
				this.m_screen_position = position;
			}
			public void set_zoom_ratio(float zoom_ratio) {
				this.m_zoom_ratio = zoom_ratio;
			}
			public void set_padding_shift(Vector2 shift) {
				this.m_padding_shift = shift;
			}
			/// <summary>
			/// Writes the components straight into the field, so it has the same effect as the
			/// Vector2 overload above.
			/// </summary>
			public void set_padding_shift(float x_shift, float y_shift) {
				this.m_padding_shift.X = x_shift;
				this.m_padding_shift.Y = y_shift;
			}

			public Vector2 get_transformed_position(Vector2 position)
			{
				return (position - this.get_screen_position() + this.get_padding_shift()) * this.get_zoom_ratio();
			}
			/// <summary>
			/// Undoes get_transformed_position: divide by zoom, add screen_position, subtract
			/// padding. Continuing the example above, (60,40)/2 + (100,50) - (10,10) gives back
			/// (120,60).
			/// </summary>
			public Vector2 get_inverse_transformed_position(Vector2 transformed_position)
			{
				return (transformed_position / this.get_zoom_ratio()) + this.get_screen_position() - this.get_padding_shift();
			}
			/// <summary>
			/// World-space rectangle that the scene covers. Its top-left is the world point under
			/// the screen origin, and its size is the scene size divided by zoom. Floor and ceiling
			/// round outward so partly visible pixels are included; for example, an 800x600 scene
			/// at zoom 1.6 gives 500x375.
			/// </summary>
			public Rectangle get_viewable_region()
			{
				Vector2 position = this.get_inverse_transformed_position(Vector2.Zero);
				return new Rectangle(
						(int) Math.Floor(position.X),
						(int) Math.Floor(position.Y),
						(int) Math.Ceiling(Global.SCENE_WIDTH / this.get_zoom_ratio()) ,
						(int) Math.Ceiling(Global.SCENE_HEIGHT  / this.get_zoom_ratio()));
			}
			/// <summary>
			/// Tests a world-space rectangle against the current viewable region with XNA's
			/// Rectangle.Intersects.
			/// </summary>
			public bool can_see(Rectangle region)
			{
				return region.Intersects(this.get_viewable_region());
			}

			/// <summary>
			/// Uniform-scale overload; it wraps the float scale into a Vector2 and calls the
			/// overload below.
			/// </summary>
			public void Draw(SpriteBatch sprite_batch, Texture2D texture, Vector2 position, Rectangle source_rectangle, Color color, float rotation,  Vector2 origin,  float scale, SpriteEffects effects, float layer_depth)
			{
				this.Draw(sprite_batch, texture, position, source_rectangle, color, rotation, origin, new Vector2(scale, scale), effects, layer_depth);
			}

			/// <summary>
			/// Moves the position into screen space and multiplies the sprite's own scale by the
			/// zoom, so the drawn size follows the camera. The origin and rotation pass through
			/// unchanged.
			/// </summary>
			public void Draw(SpriteBatch sprite_batch, Texture2D texture, Vector2 position, Rectangle source_rectangle, Color color, float rotation,  Vector2 origin,  Vector2 scale, SpriteEffects effects, float layer_depth)
			{
				sprite_batch.Draw(
					texture,
					get_transformed_position(position),
					source_rectangle,
					color,
					rotation,
					origin,
					scale * this.get_zoom_ratio(),					// Scale..
					effects,			// Flip..
					layer_depth);		// 0 ~ 1 Range..
			}
			
			/// <summary>
			/// Returns the part of the source rectangle region that lies on screen, or
			/// Rectangle.Empty when the object is wholly off one side. The on-screen extent is the
			/// transformed position plus the region's size. Pixels that overflow the screen are
			/// turned back into source pixels by dividing by scale.
			/// </summary>
			public Rectangle get_visible_region(Vector2 position, Rectangle region, float scale)
			{
				position = this.get_transformed_position(position);
				int left  = (int) Math.Floor(position.X);
				int right = left + region.Width;
				int down 	= (int) Math.Floor(position.Y);
				int up 		= down + region.Height;

				int   WIDTH = Global.SCENE_WIDTH;
				int HEIGHT = Global.SCENE_HEIGHT;

				// The third clause keeps an object that sticks out past both the left and right
				// edges. Only an object fully left of 0 or fully at or past WIDTH returns Empty;
				// the next line applies the same test vertically.
				if ((left < 0 || WIDTH  <= left) && (right <= 0 || WIDTH  < right) && (left >= 0 || right <= WIDTH )) 	return Rectangle.Empty;
				if ((down < 0 || HEIGHT <= down) && (up    <= 0 || HEIGHT < up)	  && (down >= 0 || up    <= HEIGHT)) 	return Rectangle.Empty;

				Rectangle src = region;
				if (left < 0)
				{
					// Source pixels cut from the left, rounded down. For example, left = -25 with
					// scale 2 gives 12, so X grows by 12 and Width shrinks by 12.
					int X_1 = (int) Math.Floor(-left / scale);
					src.X			+= X_1;
					src.Width	-= X_1;
				}
				if (WIDTH < right)
				{
					// Overflow past the right edge, rounded up. For example, right - WIDTH = 7
					// with scale 2 gives ceil(3.5) = 4 pixels trimmed.
					src.Width -= (int) Math.Ceiling((right - WIDTH) / scale);
				}

				if (down < 0)
				{
					int Y_1 = (int) Math.Floor(-down / scale);
					src.Y	  += Y_1;
					src.Height -= Y_1;
				}
				if (HEIGHT < up)
				{
					src.Height -= (int) Math.Ceiling((up - HEIGHT) / scale);
				}

				// When the object spans the whole width, the width becomes the screen width in
				// source pixels (for example 800/2 = 400), replacing the two trims above. X keeps
				// the left shift.
				if (left < 0 && WIDTH < right)
				{
					src.Width	= (int) Math.Ceiling(WIDTH / scale);
				}

				if (down < 0 && HEIGHT < up)
				{
					src.Height = (int) Math.Ceiling(HEIGHT / scale);
				}

				return src;
			}
		}


		// [MAX]
		private const float MAX_MOVE_RATE = 10f;
		/// <summary>
		/// Per-call limits used by get_interpolated_camera: at most 10 world units of movement, or
		/// 0.05 of zoom change, for the component that would take longer.
		/// </summary>
		private const float MAX_ZOOM_CHANGE_RATE = 0.05f;

		// [Padding..]
		private const float PADDING_RATIO_SPRITE = 0.1f;
		/// <summary>
		/// Used by get_padding: 10% of the pivot's smaller side, and 5% of the scene's width and
		/// height.
		/// </summary>
		private const float PADDING_RATIO_SCREEN = 0.05f;

		// [Min Max Ratio]
		private const float MIN_ZOOM_RATIO = 1f;
		/// <summary>
		/// get_info clamps the fitted zoom to this range. At 1 the camera never shrinks the view,
		/// so content wider than the screen is not zoomed out.
		/// </summary>
		private const float MAX_ZOOM_RATIO = 1.6f;

		/// <summary>
		/// Camera with no offset, zoom 1 and no padding shift, so world coordinates equal screen
		/// coordinates.
		/// </summary>
		static public Camera.Info get_default_camera()
		{
			return new Camera.Info();
		}
		/// <summary>
		/// Builds the camera for the pivot sprite and its surroundings and stores it through
		/// Global.set_camera_info.
		/// </summary>
		static public void LoadContent(Sprite pivot_sprite, Sprite.Collection sprites_of_interest)
		{
			Global.set_camera_info(get_info(pivot_sprite, sprites_of_interest));
		}
		/// <summary>
		/// Static forwarding overloads that draw through the given camera.
		/// </summary>
		static public void Draw(Camera.Info camera, SpriteBatch sprite_batch, Texture2D texture, Vector2 position, Rectangle source_rectangle, Color color, float rotation,  Vector2 origin,  float scale, SpriteEffects effects, float layer_depth)
		{
			Draw(camera, sprite_batch, texture, position, source_rectangle, color, rotation, origin, new Vector2(scale, scale), effects, layer_depth);
		}

		static public void Draw(Camera.Info camera, SpriteBatch sprite_batch, Texture2D texture, Vector2 position, Rectangle source_rectangle, Color color, float rotation,  Vector2 origin,  Vector2 scale, SpriteEffects effects, float layer_depth)
		{
			camera.Draw(sprite_batch, texture, position, source_rectangle, color, rotation, origin, scale, effects, layer_depth);
		}

		/// <summary>
		/// Sprite-based target camera. It starts by centring the pivot at zoom 1 and keeps only the
		/// sprites close enough to share the screen with it. It then takes the bounding box of the
		/// pivot and those sprites, and zooms it to fit with padding, clamped to [1,1.6]. Finally
		/// it places the box's top-left at the padding offset. Whenever the surroundings cannot be
		/// framed, the centred camera is returned.
		/// </summary>
		static public Camera.Info get_info(Sprite pivot_sprite, Sprite.Collection sprites_of_interest)
		{
			// NOTE : Normally, the game's default camera shows (0, 0) at Top-Left..
			//        But we always want the Pivot to be at the center of the screen, so with this function ( MAIN GOAL ),
			//        Screen position will be the pivot_player_position minus center of the screen..
			
			// NOTE : But there might exist surroundings which are within the game scene range..
			//        So to show all in screen, I will compare the top-most / bottom-most / right-most / left-most of the surroundings,
			//        Then get their max height and max width, and scale with them..

			Vector2 pivot_position = pivot_sprite.get_screen_position();

			// [Center-Settled Camera Margin]
			Vector2 screen_center			 = new Vector2(Global.SCENE_WIDTH / 2f, Global.SCENE_HEIGHT / 2f);	// Game Scene Screen Half of Width and Height of Screen Size..

			//
			// [Sprite-in-Game Scene Check]
			//

			Camera.Info info = new Camera.Info();
			// Places the pivot at the screen centre. For example, pivot (500,400) in an 800x600
			// scene gives screen position (100,100).
			info.set_screen_position(pivot_position - screen_center);
			info.set_zoom_ratio(MIN_ZOOM_RATIO);
			

			Vector2 padding = get_padding(pivot_sprite);

			Sprite.Collection sprites_of_interest_within_game_scene = new Sprite.Collection();
			foreach (Sprite sprite in sprites_of_interest)
			{
				if (is_within_game_scene_range(pivot_sprite, sprite, padding))
				{
					sprites_of_interest_within_game_scene.Add(sprite);
				}
			}



			//
			//  [DEFAULT]
			//
			if (sprites_of_interest_within_game_scene.Count == 0)						 						return info;
			// When nothing but the pivot is in range, there is nothing to frame, so the centred
			// camera is used.
			if (sprites_of_interest_within_game_scene.Count == 1 &&
					sprites_of_interest_within_game_scene[0] == pivot_sprite) 	return info;



			//
			//  [Four Pivot - Up / Down / Left / Right]
			//
			Vector2 pt_left_up = pivot_sprite.get_planar_image_top_left_position();
			// Edges of the pivot in world space. Y grows downward, so up is the smaller Y.
			float  pivot_up 	= pt_left_up.Y;
			float	pivot_down 	= pivot_up + pivot_sprite.get_height();
			float	pivot_left 	= pt_left_up.X;
			float	pivot_right	= pivot_left + pivot_sprite.get_width();

			float  up 			= pivot_up;
			float	down 			= pivot_down;
			float	left 			= pivot_left;
			float	right			= pivot_right;

			// Each tracker starts at the pivot and is replaced only by a sprite whose edge reaches
			// further out. On an equal edge, the larger sprite wins.
			Sprite higher_up = pivot_sprite, lower_down = pivot_sprite, left_most = pivot_sprite, right_most = pivot_sprite;
			foreach (Sprite sprite in sprites_of_interest_within_game_scene)
			{
				Vector2 pt_left_up_2nd = sprite.get_planar_image_top_left_position();
				
				float up_2nd    = pt_left_up_2nd.Y;
				float down_2nd  = up_2nd + sprite.get_height();
				float left_2nd  = pt_left_up_2nd.X;
				float right_2nd = left_2nd + sprite.get_width();

				if (up_2nd < up)
				{
					up = up_2nd;
					higher_up = sprite;
				}
				else if (up_2nd == up && sprite.get_height() > higher_up.get_height())
				{
					higher_up = sprite;
				}

				if (down_2nd > down)
				{
					down = down_2nd;
					lower_down = sprite;
				}
				else if (down_2nd == down && sprite.get_height() > lower_down.get_height())
				{
					lower_down = sprite;
				}

				if (left_2nd < left)
				{
					left = left_2nd;
					left_most = sprite;
				}
				else if (left_2nd == left && sprite.get_width() > left_most.get_width())
				{
					left_most = sprite;
				}

				if (right_2nd > right)
				{
					right = right_2nd;
					right_most = sprite;
				}
				else if (right_2nd == right && sprite.get_width() > right_most.get_width())
				{
					right_most = sprite;
				}

			}


			//
			// [Four Max Height and Width]
			//
			float   max_height		=
				higher_up == pivot_sprite	? 0f : higher_up.get_height();
			// Adds the heights of the topmost and bottommost sprites, leaving the pivot out and
			// counting a sprite once when it is both. For example, 40 and 60 give 100, while one
			// 40-tall sprite at both ends gives 40. Widths are summed the same way.
			if (higher_up != lower_down)
			{
				max_height += lower_down == pivot_sprite ? 0f : lower_down.get_height();
			}
			float max_width		 = left_most == pivot_sprite  ? 0f : left_most.get_width();
			if (left_most != right_most)
			{
				max_width  += right_most == pivot_sprite ? 0f : right_most.get_width();
			}

			// Screen space left after padding on both sides.
			float	screen_range_width  = Global.SCENE_WIDTH - 1f * (padding.X + padding.X);
			float	screen_range_height 	 = Global.SCENE_HEIGHT  - 1f * (padding.Y + padding.Y);

			// Size of the world bounding box that has to be framed.
			float	game_scene_width 	= right - left;
			float game_scene_height = down  - up;

			// Gives up and keeps the centred camera when the box is too big. For example, scene
			// 800, padding 40, range 720 and max_width 100 make the limit 860, so a box 900 wide
			// returns the centred camera.
			if (
				1f * game_scene_width 	>= screen_range_width  + 1f * (max_width  + padding.X) ||
				1f * game_scene_height >= screen_range_height + 1f * (max_height + padding.Y))
			{
				return info;
			}


			// Zoom that fits the box plus padding on both sides; for example, 800 / (600 + 80) ≈
			// 1.18. Taking the smaller of x and y makes both axes fit.
			float x = Global.SCENE_WIDTH / ( game_scene_width  + 1f * (padding.X + padding.X) );
			float y = Global.SCENE_HEIGHT  / ( game_scene_height + 1f * (padding.Y + padding.Y) );

			// [Min Zoom Ratio is 1]
			float zoom_ratio = Math.Min(x, y);
			// Clamps the zoom to [MIN_ZOOM_RATIO, MAX_ZOOM_RATIO]. At 1, a box larger than the
			// screen stays unscaled and is handled by the shifts below.
			if (zoom_ratio < MIN_ZOOM_RATIO)
			{
				zoom_ratio = MIN_ZOOM_RATIO;
			}
			else if (zoom_ratio > MAX_ZOOM_RATIO)
			{
				zoom_ratio = MAX_ZOOM_RATIO;
			}

			// Size of the box on screen after zooming.
			screen_range_width  = game_scene_width  * zoom_ratio;
			screen_range_height = game_scene_height * zoom_ratio;

			// Kept so the code below can tell whether the padding grew to centre the box.
			Vector2 padding_prev = padding;

			// NOTE : Minimum..
			padding.X = Math.Max( (Global.SCENE_WIDTH - screen_range_width)   / (2f * zoom_ratio), padding.X );
			// Half of the spare screen space, turned into world units by dividing by zoom, and
			// never less than the base padding; the line above does the same for X. This centres
			// the box. For example, scene 800 with a box of 400 at zoom 1.6 (640 px) gives (800 -
			// 640)/3.2 = 50.
			padding.Y =	Math.Max( (Global.SCENE_HEIGHT  - screen_range_height) / (2f * zoom_ratio), padding.Y );

			Vector2 rebased_position_add_vec = Vector2.Zero;

			// Only at zoom 1 with unchanged padding, meaning the box nearly or fully fills the
			// screen. In that case the view is shifted off the box's top-left so the pivot stays
			// in view.
			if (zoom_ratio == MIN_ZOOM_RATIO)
			{
				if (padding.X == padding_prev.X)
				{
					// True when the pivot's left edge is within padding of the box's left edge.
					// The box's left can never be right of the pivot's left.
					if (left > pivot_left - padding.X) 
					{
						if (Global.SCENE_WIDTH < zoom_ratio * (pivot_right + padding.X - left))
						{
							// Halfway between the two shifts used below: one puts the pivot's left
							// edge at the padding, and the other puts its right edge one padding
							// from the screen's right.
							rebased_position_add_vec.X = (pivot_left - left + zoom_ratio * (pivot_right + padding.X + padding.X - left) - Global.SCENE_WIDTH) / 2f;
						}
						else
						{
							// The screen position becomes pivot_left, so the pivot's left lands at
							// (pivot_left - pivot_left + padding) * 1 = padding pixels from the
							// screen edge.
							rebased_position_add_vec.X = pivot_left - left;
						}
					}
					else if (Global.SCENE_WIDTH < zoom_ratio * (pivot_right + padding.X + padding.X - left))
					{
						// Shifts by the overflow. Tracing it through, the pivot's right edge lands
						// at SCENE_WIDTH - padding.X on screen.
						rebased_position_add_vec.X = zoom_ratio * (pivot_right + padding.X + padding.X - left) - Global.SCENE_WIDTH;
					}
				}
				// Vertical version of the shifts above, using the pivot's top and bottom and
				// SCENE_HEIGHT.
				if (padding.Y == padding_prev.Y)
				{
					if (up > pivot_up - padding.Y) 
					{
						if (Global.SCENE_HEIGHT < zoom_ratio * (pivot_down + padding.Y + padding.Y - up))
						{
							rebased_position_add_vec.Y = (pivot_up - up + zoom_ratio * (pivot_down + padding.Y + padding.Y - up) - Global.SCENE_HEIGHT) / 2f;
						}
						else
						{
							rebased_position_add_vec.Y = pivot_up - up;
						}
					}
					else if (Global.SCENE_HEIGHT < zoom_ratio * (pivot_down + padding.Y + padding.Y - up)) 
					{
						rebased_position_add_vec.Y = zoom_ratio * (pivot_down + padding.Y + padding.Y - up) - Global.SCENE_HEIGHT;
					}
				}
			}

			// The box's top-left, plus any shift, becomes the screen position. The padding shift
			// then draws it padding * zoom pixels in. For example, padding 50 at zoom 1.6 puts the
			// box's left edge at 80 px.
			info.set_screen_position(new Vector2(left + rebased_position_add_vec.X, up + rebased_position_add_vec.Y));
			info.set_zoom_ratio(zoom_ratio);
			info.set_padding_shift(padding.X, padding.Y);

			return info;
		}
		/// <summary>
		/// Builds the rectangle-based target camera and steps toward it from prev_camera. The
		/// caller passes the returned camera back in as prev_camera on the next call to keep
		/// moving.
		/// </summary>
		static public Camera.Info get_next_camera(Camera.Info prev_camera, Rectangle pivot_rectangle, Vector2 pivot_position, RectangleCollection rectangles_of_interest)
		{
			//
			// [Sprite-in-Game Scene Check]
			//

			Camera.Info camera_goal = get_info(pivot_rectangle, pivot_position, rectangles_of_interest);
			Camera.Info new_camera  = get_interpolated_camera(prev_camera, camera_goal);

			return new_camera;
		}
		/// <summary>
		/// Centres pivot_position on screen at zoom 1 with no padding shift.
		/// </summary>
		static public Camera.Info get_centered_camera(Rectangle pivot, Vector2 pivot_position)
		{
			Vector2 screen_center = new Vector2(Global.SCENE_WIDTH / 2f, Global.SCENE_HEIGHT / 2f);	// Game Scene Screen Half of Width and Height of Screen Size..

			Camera.Info info = new Camera.Info();
			info.set_screen_position(pivot_position - screen_center);
			info.set_zoom_ratio(MIN_ZOOM_RATIO);

			return info;
		}
		/// <summary>
		/// Rectangle version of the sprite-based get_info, with edges taken from
		/// Rectangle.Top/Bottom/Left/Right.
		/// </summary>
		static public Camera.Info get_info(Rectangle pivot, Vector2 pivot_position, RectangleCollection rectangles_of_interest)
		{
			// NOTE : Normally, the game's default camera shows (0, 0) at Top-Left..
			//        But we always want the Pivot to be at the center of the screen, so with this function ( MAIN GOAL ),
			//        Screen position will be the pivot_player_position minus center of the screen..
			
			// NOTE : But there might exist surroundings which are within the game scene range..
			//        So to show all in screen, I will compare the top-most / bottom-most / right-most / left-most of the surroundings,
			//        Then get their max height and max width, and scale with them..

			// [Center-Settled Camera Margin]
			Camera.Info info = get_centered_camera(pivot, pivot_position);

			Vector2 padding = get_padding(pivot);

			// Capacity is preset to the input count, since at most every rectangle passes the
			// filter.
			RectangleCollection rectangles_of_interest_within_game_scene = new RectangleCollection(rectangles_of_interest.Count);
			foreach (Rectangle rectangle in rectangles_of_interest)
			{
				if (is_within_game_scene_range(pivot, rectangle, padding))
				{
					rectangles_of_interest_within_game_scene.Add(rectangle);
				}
			}


			//
			//  [DEFAULT]
			//
			if (rectangles_of_interest_within_game_scene.Count == 0)									return info;
			// XNA Rectangle compares by value, so any rectangle equal to the pivot counts as the
			// pivot here and in the checks below.
			if (rectangles_of_interest_within_game_scene.Count == 1 &&
						rectangles_of_interest_within_game_scene[0] == pivot) 	return info;



			//
			//  [Four Pivot - Up / Down / Left / Right]
			//
			float  up 		= pivot.Top;
			float	down 		= pivot.Bottom;
			float	left 		= pivot.Left;
			float	right		= pivot.Right;

			// Ties keep the larger rectangle. At an equal top the one reaching lower wins, and at
			// an equal bottom the one starting higher wins; Left and Right work the same way.
			Rectangle higher_up = pivot, lower_down = pivot, left_most = pivot, right_most = pivot;
			foreach (Rectangle rectangle in rectangles_of_interest_within_game_scene)
			{
				if (rectangle.Top < up)
				{
					up = rectangle.Top;
					higher_up = rectangle;
				}
				else if (rectangle.Top == up && rectangle.Bottom > higher_up.Bottom)	// Perfectly PRIORITIZING HEIGHT..
				{
					higher_up = rectangle;
				}

				if (rectangle.Bottom > down)
				{
					down = rectangle.Bottom;
					lower_down = rectangle;
				}
				else if (rectangle.Bottom == down && rectangle.Top < lower_down.Top)
				{
					lower_down = rectangle;
				}

				if (rectangle.Left < left)
				{
					left = rectangle.Left;
					left_most = rectangle;
				}
				else if (rectangle.Left == left && rectangle.Right > left_most.Right)	// Perfectly PRIORITIZING WIDTH..
				{
					left_most = rectangle;
				}

				if (rectangle.Right > right)
				{
					right = rectangle.Right;
					right_most = rectangle;
				}
				else if (rectangle.Right == right && rectangle.Left < right_most.Left)
				{
					right_most = rectangle;
				}
			}


			//
			// [Four Max Height and Width]
			//
			float   max_height		=
				higher_up == pivot	? 0f : higher_up.Bottom - higher_up.Top;
			// Same sum as the sprite version, with height taken as Bottom - Top.
			if (higher_up != lower_down)
			{
				max_height += lower_down == pivot ? 0f : lower_down.Bottom - lower_down.Top;
			}
			float max_width		 =  left_most == pivot ? 0f : left_most.Right - left_most.Left;
			if (left_most != right_most)
			{
				max_width	 += right_most == pivot ? 0f : right_most.Right - right_most.Left;
			}

			float	screen_range_width	 		 = Global.SCENE_WIDTH - 1f * (padding.X + padding.X);
			float	screen_range_height 	 = Global.SCENE_HEIGHT  - 1f * (padding.Y + padding.Y);

			float	game_scene_width 	= right - left;
			float game_scene_height = down  - up;

			// Same give-up test as the sprite version: a box too big to frame keeps the centred
			// camera.
			if (
				1f * game_scene_width 	>= screen_range_width  + 1f * (max_width  + padding.X) ||
				1f * game_scene_height >= screen_range_height + 1f * (max_height + padding.Y))
			{
				return info;
			}


			float x = Global.SCENE_WIDTH / ( game_scene_width  + 1f * (padding.X + padding.X) );
			float y = Global.SCENE_HEIGHT  / ( game_scene_height + 1f * (padding.Y + padding.Y) );

			// [Min Zoom Ratio is 1]
			float zoom_ratio = Math.Min(x, y);
			if (zoom_ratio < MIN_ZOOM_RATIO)
			{
				zoom_ratio = MIN_ZOOM_RATIO;
			}
			else if (zoom_ratio > MAX_ZOOM_RATIO)
			{
				zoom_ratio = MAX_ZOOM_RATIO;
			}

			screen_range_width   = game_scene_width  * zoom_ratio;
			screen_range_height = game_scene_height * zoom_ratio;

			Vector2 padding_prev = padding;

			// NOTE : Minimum..
			padding.X = Math.Max( (Global.SCENE_WIDTH - screen_range_width)   / (2f * zoom_ratio), padding.X );
			padding.Y =	Math.Max( (Global.SCENE_HEIGHT  - screen_range_height) / (2f * zoom_ratio), padding.Y );

			Vector2 rebased_position_add_vec = Vector2.Zero;

			// Same zoom-1 shifts as the sprite version, using the pivot rectangle's edges.
			if (zoom_ratio == MIN_ZOOM_RATIO)
			{
				if (padding.X == padding_prev.X)
				{
					if (left > pivot.Left - padding.X) 
					{
						if (Global.SCENE_WIDTH < zoom_ratio * (pivot.Right + padding.X - left))
						{
							rebased_position_add_vec.X = (pivot.Left - left + zoom_ratio * (pivot.Right + padding.X + padding.X - left) - Global.SCENE_WIDTH) / 2f;
						}
						else
						{
							rebased_position_add_vec.X = pivot.Left - left;
						}
					}
					else if (Global.SCENE_WIDTH < zoom_ratio * (pivot.Right + padding.X + padding.X - left))
					{
						rebased_position_add_vec.X = zoom_ratio * (pivot.Right + padding.X + padding.X - left) - Global.SCENE_WIDTH;
					}
				}
				if (padding.Y == padding_prev.Y)
				{
					if (up > pivot.Top - padding.Y) 
					{
						if (Global.SCENE_HEIGHT < zoom_ratio * (pivot.Bottom + padding.Y + padding.Y - up))
						{
							rebased_position_add_vec.Y = (pivot.Top - up + zoom_ratio * (pivot.Bottom + padding.Y + padding.Y - up) - Global.SCENE_HEIGHT) / 2f;
						}
						else
						{
							rebased_position_add_vec.Y = pivot.Top - up;
						}
					}
					else if (Global.SCENE_HEIGHT < zoom_ratio * (pivot.Bottom + padding.Y + padding.Y - up)) 
					{
						rebased_position_add_vec.Y = zoom_ratio * (pivot.Bottom + padding.Y + padding.Y - up) - Global.SCENE_HEIGHT;
					}
				}
			}

			info.set_screen_position(new Vector2(left + rebased_position_add_vec.X, up + rebased_position_add_vec.Y));
			info.set_zoom_ratio(zoom_ratio);
			info.set_padding_shift(padding.X, padding.Y);

			return info;
		}

		/// <summary>
		/// True when the other sprite is close enough to fit on screen beside the pivot on both
		/// axes. When the other sprite starts to the right, the test is whether padding plus the
		/// gap from the pivot's right edge to its left exceeds the scene width. For example, with
		/// scene 800, padding 40, pivot at 0 and 100 wide, and other at 900: 40 + 900 - 100 = 840
		/// &gt; 800, so it returns false.
		/// </summary>
		static private bool is_within_game_scene_range(Sprite pivot_sprite, Sprite other_sprite, Vector2 padding)
		{
			Vector2 pivot_position = pivot_sprite.get_planar_image_top_left_position();
			Vector2 other_position = other_sprite.get_planar_image_top_left_position();

			float dif = pivot_position.X - other_position.X;
			if (dif < 0f)
			{
				if (padding.X - dif - pivot_sprite.get_width() > Global.SCENE_WIDTH)
				{
					return false;
				}
			}
			else if (padding.X + dif - other_sprite.get_width() > Global.SCENE_WIDTH)
			{
				return false;
			}

			// The same test on Y, using heights and SCENE_HEIGHT.
			dif = pivot_position.Y - other_position.Y;
			if (dif < 0f)
			{
				if (padding.Y - dif - pivot_sprite.get_height() > Global.SCENE_HEIGHT)
				{
					return false;
				}
			}
			else if (padding.Y + dif - other_sprite.get_height() > Global.SCENE_HEIGHT)
			{
				return false;
			}
			return true;
		}
		/// <summary>
		/// Rectangle version of the range test. The width and height come from the edges of
		/// whichever side is nearer the gap.
		/// </summary>
		static private bool is_within_game_scene_range(Rectangle pivot, Rectangle other, Vector2 padding)
		{
			float dif = pivot.Left - other.Left;
			if (dif < 0f)
			{
				float width = pivot.Right - pivot.Left;
				if (padding.X - dif - width > Global.SCENE_WIDTH)
				{
					return false;
				}
			}
			else
			{
				float width = other.Right - other.Left;
				if (padding.X + dif - width > Global.SCENE_WIDTH)
				{
					return false;
				}
			}

			dif = pivot.Top - other.Top;
			if (dif < 0f)
			{
				float height = pivot.Bottom - pivot.Top;
				if (padding.Y - dif - height > Global.SCENE_HEIGHT)
				{
					return false;
				}
			}
			else
			{
				float height = other.Bottom - other.Top;
				if (padding.Y + dif - height > Global.SCENE_HEIGHT)
				{
				 	return false;
				}
			}
			return true;
		}

		/// <summary>
		/// When the sprite padding (10% of its smaller side) is below either screen padding (5% of
		/// width or height), it is used on both axes. Otherwise the per-axis screen padding is
		/// kept. For example, a 64x100 sprite in an 800x600 scene gives (6.4,6.4), while a
		/// 1000x1000 sprite gives (40,30).
		/// </summary>
		static private Vector2 get_padding(Sprite pivot_sprite)
		{
			float height = pivot_sprite.get_height();
			float width  = pivot_sprite.get_width();

			float screen_width  = Global.SCENE_WIDTH;
			float screen_height = Global.SCENE_HEIGHT;

			// NOTE : 0.05f == screen_pivot_padding_ratio..
			//        The padding is the smaller of the sprite-based padding and the screen-based padding..
			float		padding 	 = PADDING_RATIO_SPRITE * Math.Min(width, height);
			Vector2 default_padding = 	PADDING_RATIO_SCREEN * new Vector2(screen_width, screen_height);		
			if (padding < default_padding.X || padding < default_padding.Y)
			{
				default_padding.X = padding;
				default_padding.Y = padding;
			}

			return default_padding;
		}
		/// <summary>
		/// Same rule, with the size taken from the rectangle's edges.
		/// </summary>
		static private Vector2 get_padding(Rectangle pivot)
		{
			float height = pivot.Bottom - pivot.Top;
			float width  = pivot.Right  - pivot.Left;

			float screen_width  = Global.SCENE_WIDTH;
			float screen_height = Global.SCENE_HEIGHT;

			// NOTE : 0.05f == screen_pivot_padding_ratio..
			//        The padding is the smaller of the sprite-based padding and the screen-based padding..
			float		padding 	 = PADDING_RATIO_SPRITE * Math.Min(width, height);
			Vector2 default_padding = 	PADDING_RATIO_SCREEN * new Vector2(screen_width, screen_height);		
			if (padding < default_padding.X || padding < default_padding.Y)
			{
				default_padding.X = padding;
				default_padding.Y = padding;
			}

			return default_padding;
		}

		/// <summary>
		/// ratio_1 and ratio_2 are the fractions of the full move and the full zoom change that one
		/// capped step covers. The smaller fraction is used for position, zoom and padding alike,
		/// so they all arrive together. For example, a move of 50 and a zoom change of 0.02 give
		/// 0.2 and 2.5, so the camera moves 10 units and zooms 0.004. A zero difference divides to
		/// infinity, and the other branch is taken.
		/// </summary>
		static public Camera.Info get_interpolated_camera(Camera.Info prev_camera, Camera.Info new_camera)
		{
			Vector2 position_vec = new_camera.get_screen_position() - prev_camera.get_screen_position();
			float position_dif	 = position_vec.Length();
			float zoom_dif 			 = Math.Abs(new_camera.get_zoom_ratio() - prev_camera.get_zoom_ratio());

			float ratio_1 = MAX_MOVE_RATE 				 / position_dif;
			float ratio_2	= MAX_ZOOM_CHANGE_RATE / zoom_dif;

			if (ratio_1 < ratio_2)
			{
				// NOTE : Movement defines the speed..
				if (position_dif >= MAX_MOVE_RATE)
				{
					if (new_camera.get_zoom_ratio() < prev_camera.get_zoom_ratio())		// If get smaller..
					{
						// zoom_dif was taken as an absolute value, so the sign is put back to zoom
						// toward the target.
						zoom_dif = -zoom_dif;
					}

					float ratio = ratio_1;

					Camera.Info interpolated_camera = new Camera.Info();
					interpolated_camera.set_screen_position( prev_camera.get_screen_position() + ratio * position_vec );
					interpolated_camera.set_zoom_ratio( prev_camera.get_zoom_ratio() + ratio * zoom_dif );
					Vector2 padding_shift_dif = new_camera.get_padding_shift() - prev_camera.get_padding_shift();
					interpolated_camera.set_padding_shift(prev_camera.get_padding_shift() + ratio * padding_shift_dif);

					return interpolated_camera;
				}
			}
			else
			{
				// NOTE : Zoom defines the speed..
				if (zoom_dif >= MAX_ZOOM_CHANGE_RATE)
				{
					if (new_camera.get_zoom_ratio() < prev_camera.get_zoom_ratio())		// If get smaller..
					{
						zoom_dif = -zoom_dif;
					}

					float ratio = ratio_2;

					Camera.Info interpolated_camera = new Camera.Info();
					interpolated_camera.set_screen_position( prev_camera.get_screen_position() + ratio * position_vec );
					interpolated_camera.set_zoom_ratio( prev_camera.get_zoom_ratio() + ratio * zoom_dif );
					Vector2 padding_shift_dif = new_camera.get_padding_shift() - prev_camera.get_padding_shift();
					interpolated_camera.set_padding_shift(prev_camera.get_padding_shift() + ratio * padding_shift_dif);

					return interpolated_camera;
				}
			}
			
			// Once the limiting change is under one step, the target camera instance itself is
			// returned.
			return new_camera;
		}

		/// <summary>
		/// Flattens a 3D position: height Z moves the point up the screen. For example, (10,50,20)
		/// becomes (10,30).
		/// </summary>
		static public Vector2 get_transform_to_2D_screen_representation(Vector3 vector)
		{
			return new Vector2(vector.X, vector.Y - vector.Z);
		}

		/// <summary>
		/// Compares by Y first, then Z, then X, with larger values counting as in front. When all
		/// three are equal, hash codes decide, so identical positions return true.
		/// </summary>
		static public bool is_in_front(Vector3 position, Vector3 compared_position)
		{
			// NOTE : Y-Axis is looked in backwards in case of "XYZ"... 

			if (position.Y > compared_position.Y) return true;
			else if (position.Y < compared_position.Y) return false;

			if (position.Z > compared_position.Z) return true;
			else if (position.Z < compared_position.Z) return false;

			if (position.X > compared_position.X) return true;
			else if (position.X < compared_position.X) return false;

			return position.GetHashCode() >= compared_position.GetHashCode();
		}
	}
}
