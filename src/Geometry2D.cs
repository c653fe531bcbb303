/*
 * Computes whole-step boundary points of a circle and prepares to draw one through a camera. A
 * greedy walk of unit steps traces the quarter arc from the rightmost point up to the top point.
 * That arc is then mirrored across the vertical and horizontal lines through the origin to close
 * the ring.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

namespace Windows_Game_2010_01_23
{
    public static class Geometry2D
    {
        public static void draw_circle(Camera.Info camera, SpriteBatch sprite_batch, Color color, Vector2 origin, float radius)
        {
            Rectangle point_rectangle = new Rectangle(0, 0, 1, 1);
            // Origin and radius are moved into screen space by the camera before the boundary is
            // computed, and the radius is rounded to whole pixels.
            Vector2 transformed_origin = camera.get_transformed_position(origin);
            float transformed_radius = camera.get_zoom_ratio() * radius;

            Vector2Collection boundary_points = get_circle_boundary_positions(transformed_origin, (int) Math.Round(transformed_radius));

            foreach (Vector2 point in boundary_points)
            {
            }
        }

        public static Vector2Collection get_circle_boundary_positions(Vector2 origin, int radius)
        {
            Vector2Collection s_points = new Vector2Collection();

            Vector2 start_position = new Vector2(origin.X + radius, origin.Y);
            Vector2 end_position = new Vector2(origin.X, origin.Y - radius);

            s_points.Add(start_position);
            Vector2 current_position = start_position;
            // Each step takes the neighbour nearest the true circle. The walk stops at the top
            // point or when it leaves the arc's box. Radius 0 starts on the end point, which gives
            // one point and no mirrors.
            while (current_position != end_position)
            {
                current_position = get_next_circle_position(current_position, origin, radius);
                if (current_position.X < end_position.X || current_position.Y < end_position.Y)
                {
                    break;
                }
                s_points.Add(current_position);
            }
            
            // Mirrors are taken only from the points present before this loop, and points on the
            // mirror line are skipped so they are not doubled. For origin (0,0) and radius 1, the
            // walk gives (1,0) and (0,-1). This loop adds (-1,0) and the next adds (0,1), four
            // points in all.
            int points_size = s_points.Count;
            for (int i = 0; i < points_size; ++i)
            {
                Vector2 point = s_points[i];

                float diff_x = origin.X - point.X;
                if (diff_x != 0)
                {
                    Vector2 new_point = new Vector2(diff_x + origin.X, point.Y);
                    s_points.Add(new_point);
                }
            }

            points_size = s_points.Count;
            for (int i = 0; i < points_size; ++i)
            {
                Vector2 point = s_points[i];

                float diff_y = origin.Y - point.Y;
                if (diff_y != 0)
                {
                    Vector2 new_point = new Vector2(point.X, diff_y + origin.Y);
                    s_points.Add(new_point);
                }
            }
            
            return s_points;
        }

        private static Vector2 get_next_circle_position(
            Vector2 start_position
            , Vector2 origin
            , float radius)
        {
            // The candidates are the left, upper and upper-left neighbours. The left one is the
            // default, and the others replace it only with a strictly smaller distance error, so a
            // tie keeps the earlier candidate.
            Vector2 starting_position = start_position + new Vector2(-1, 0);
            float min_radius_diff = Math.Abs(radius - (origin - starting_position).Length());
            
            Vector2 nearest_position = starting_position;

            set_nearest_circle_position(ref origin, ref radius, start_position + new Vector2(0, -1), ref nearest_position, ref min_radius_diff);
            set_nearest_circle_position(ref origin, ref radius, start_position + new Vector2(-1, -1), ref nearest_position, ref min_radius_diff);

            return nearest_position;
        }

        private static void set_nearest_circle_position(
            ref Vector2 origin
            , ref float radius
            , Vector2 test_position
            , ref Vector2 nearest_position
            , ref float min_radius_diff)
        {
            float radius_diff = Math.Abs(radius - (origin - test_position).Length());
            if (radius_diff < min_radius_diff)
            {
                nearest_position = test_position;
                min_radius_diff = radius_diff;
            }
        }
    }
}
