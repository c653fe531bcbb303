/*
 * Sprite that forms a tree of UI elements, each with a child list and a parent link. Drawing,
 * updating, scaling, moving and pivot offsets all pass down recursively to children. Click and
 * drag events go to the topmost visible child under the point, recursively, and this element's own
 * handler fires only when no child takes it. Position setters give children a pivot offset taken
 * from the position change. SetToFront reorders a child within its parent, which changes both draw
 * order and which element is hit first.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Windows_Game_2010_01_23
{
    class GraphicalElement : Sprite
    {
        public delegate void MouseClickHandler(int x, int y);
        public delegate void MouseDragHandler(int x, int y, int dx, int dy);

        private MouseClickHandler click_handler;
        private MouseDragHandler drag_handler;

        /// <summary>
        /// Custom accessors combine and remove handlers under a lock on this element.
        /// </summary>
        public event MouseClickHandler OnClick
        {
            add
            {
                lock (this)
                {
                    click_handler += value;
                }
            }
            remove
            {
                lock (this)
                {
                    click_handler -= value;
                }
            }
        }

        public event MouseDragHandler OnDrag
        {
            add
            {
                lock (this)
                {
                    drag_handler += value;
                }
            }
            remove
            {
                lock (this)
                {
                    drag_handler -= value;
                }
            }
        }

        /// <summary>
        /// Drawn in list order, so the last child is drawn on top; hit tests search from the end so
        /// the top child wins.
        /// </summary>
        private List<GraphicalElement> childs;
        private GraphicalElement parent;

        public GraphicalElement(Texture2D sprite_texture, Vector2 local_position) 
            : base(sprite_texture)
        {
            // Created before the position setters run, because their overrides iterate childs.
            childs = new List<GraphicalElement>();
            set_position_x(local_position.X);
            set_position_y(local_position.Y);
        }
        public GraphicalElement(GraphicsDevice gdc, string texture_filename, Vector2 local_position) 
            : base(gdc, texture_filename)
        {
            childs = new List<GraphicalElement>();
            set_position_x(local_position.X);
            set_position_y(local_position.Y);
        }
        public void Add(GraphicalElement ge)
        {
            // The child's pivot offset becomes this element's current position; the override also
            // passes that offset on to the child's own children.
            ge.set_pivot_offset(get_position());
            ge.parent = this;
            childs.Add(ge);
        }

        /// <summary>
        /// A point outside this element never reaches its children, even if a child extends past
        /// this element's bounds.
        /// </summary>
        public void ActivateClickEvent(int x, int y)
        {
            if (IsVisible && IsWithinRegion(x, y))
            {
                bool activate_cur = true;
                // Searches from the top child down and stops at the first visible child containing
                // the point, so overlapping siblings never both receive the click.
                for (int i = childs.Count - 1; i >= 0; i--)
                {
                    GraphicalElement ge = childs[i];
                    if (ge.IsVisible && ge.IsWithinRegion(x, y))
                    {
                        activate_cur = false;
                        ge.ActivateClickEvent(x, y);
                        break;
                    }
                }
                if (activate_cur && click_handler != null)
                {
                    click_handler(x, y);
                }
            }
        }

        public void ActivateDragEvent(int x, int y, int dx, int dy)
        {
            if (IsVisible && IsWithinRegion(x, y))
            {
                bool activate_cur = true;
                for (int i = childs.Count - 1; i >= 0; i--)
                {
                    GraphicalElement ge = childs[i];
                    if (ge.IsVisible && ge.IsWithinRegion(x, y))
                    {
                        activate_cur = false;
                        ge.ActivateDragEvent(x, y, dx, dy);
                        // Returning here has the same effect as the break in ActivateClickEvent,
                        // since nothing else would run.
                        return;
                    }
                }
                if (activate_cur && drag_handler != null)
                {
                    drag_handler(x, y, dx, dy);
                }
            }
        }

        /// <summary>
        /// Moving the element to the end of its parent's list makes it draw last and be hit first;
        /// a root element is left unchanged.
        /// </summary>
        public void SetToFront()
        {
            if (parent != null)
            {
                parent.childs.Remove(this);
                parent.childs.Add(this);
            }
        }

        public override void Draw(SpriteBatch sprite_batch)
        {
            // Hiding an element hides its whole subtree, while Alpha 0 skips only this element's
            // own drawing and still draws the children.
            if (IsVisible)
            {
                if (Alpha > 0)
                {
                    base.Draw(sprite_batch);
                }
                foreach (GraphicalElement child in childs)
                {
                    child.Draw(sprite_batch);
                }
            }
        }

        public override void Update(GameTime game_time)
        {
            base.Update(game_time);
            foreach(GraphicalElement ge in childs)
            {
                ge.Update(game_time);
            }
        }

        /// <summary>
        /// Every descendant gets the same absolute scale, not a scale relative to its parent.
        /// </summary>
        public override void set_scale(float s)
        {
            base.set_scale(s);
            foreach (GraphicalElement item in childs)
            {
                item.set_scale(s);
            }
        }

        public override void set_planar_position(Vector2 pos)
        {
            foreach (GraphicalElement item in childs)
            {
                // The difference is read before the position changes; e.g. from (100, 50) to (130,
                // 50) each child's offset becomes (30, 0). set_position then sets it again with a
                // z difference of 0.
                item.set_pivot_offset(pos.X - get_position_x(), pos.Y - get_position_y());
            }
            set_planar_position(pos.X, pos.Y);
        }

        public override void set_planar_position(float x, float y)
        {
            set_position(x, y, get_position_z());
        }

        public override void set_position(Vector3 pos)
        {
            set_position(pos.X, pos.Y, pos.Z);
        }

        public override void set_position(float x, float y, float z)
        {
            // Same ordering rule: each child's offset is the difference between the new and
            // current position, read before base.set_position updates it.
            foreach (GraphicalElement item in childs)
            {
                item.set_pivot_offset(x - get_position_x(), y - get_position_y(), z - get_position_z());
            }
            base.set_position(x, y, z);
        }

        public override void set_position_x(float x)
        {
            // The single-axis setters go through set_position so children are updated on every
            // axis change.
            set_position(x, get_position_y(), get_position_z());
        }

        public override void set_position_y(float y)
        {
            set_position(get_position_x(), y, get_position_z());
        }

        public override void set_position_z(float z)
        {
            set_position(get_position_x(), get_position_y(), z);
        }

        /// <summary>
        /// All pivot offset overloads pass the same offset unchanged to every descendant rather
        /// than combining it with their own.
        /// </summary>
        public override void set_pivot_offset(Vector2 pos_offset)
        {
            base.set_pivot_offset(pos_offset);
            foreach (GraphicalElement item in childs)
            {
                item.set_pivot_offset(pos_offset);
            }
        }

        public override void set_pivot_offset(float x, float y)
        {
            base.set_pivot_offset(x, y);
            foreach (GraphicalElement item in childs)
            {
                item.set_pivot_offset(x, y);
            }
        }

        public override void set_pivot_offset(Vector3 pos_offset)
        {
            base.set_pivot_offset(pos_offset);
            foreach (GraphicalElement item in childs)
            {
                item.set_pivot_offset(pos_offset);
            }
        }

        public override void set_pivot_offset(float x, float y, float z)
        {
            base.set_pivot_offset(x, y, z);
            foreach (GraphicalElement item in childs)
            {
                item.set_pivot_offset(x, y, z);
            }
        }

        /// <summary>
        /// All move overloads move every descendant by the same amount, so the subtree keeps its
        /// layout.
        /// </summary>
        public override void move(Vector2 move_vector)
        {
            base.move(move_vector);
            foreach (GraphicalElement item in childs)
            {
                item.move(move_vector);
            }
        }

        public override void move(Vector3 move_vector)
        {
            base.move(move_vector);
            foreach (GraphicalElement item in childs)
            {
                item.move(move_vector);
            }
        }

        public override void move(Vector2 move_direction, Vector2 directional_speed)
        {
            base.move(move_direction, directional_speed);
            foreach (GraphicalElement item in childs)
            {
                item.move(move_direction, directional_speed);
            }
        }

        public override void move(Vector3 move_direction, Vector3 directional_speed)
        {
            base.move(move_direction, directional_speed);
            foreach (GraphicalElement item in childs)
            {
                item.move(move_direction, directional_speed);
            }
        }

        private bool IsWithinRegion(int x, int y)
        {
            // The bounds check is inclusive on both sides; for X = 10 and Width = 20, x from 10 to
            // 30 counts, including 30 = Right.
            Rectangle boundary = get_rectangle_boundary();
            if (x < boundary.Left || x > boundary.Right ||
                y < boundary.Top || y > boundary.Bottom)
            {
                return false;
            }
            return true;
        }
    }
}
