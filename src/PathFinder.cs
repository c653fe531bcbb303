using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Windows_Game_2010_01_23 {

    /**
     * Represents a path from start to finish
     * Smoother if used with tile sizes of 1 : 1 ratio.
     */
    public sealed class PathFinder {

        #region 
        private const int TILE_HEIGHT_WIDTH_RATIO = 1;
        private int WIDTH;
        private int HEIGHT;

        /**
         * Compares nodes on it's F value
         */
        internal class NodeComparer : IComparer<int> {
            private SearchNode[] mMatrix;

            public NodeComparer (SearchNode[] matrix) {
                mMatrix = matrix;
            }

            /// <summary>
            /// Open set entries are indices, so ordering looks up the F score in the shared node
            /// array; F of a node must not change while it is queued unless it is reinserted.
            /// </summary>
            public int Compare (int a, int b) {
                if (mMatrix[a].F > mMatrix[b].F) {
                    return 1;
                } else if (mMatrix[a].F < mMatrix[b].F) {
                    return -1;
                }
                return 0;
            }
        }
        #endregion

        #region
        /**
         * Represents a node in the search space.
         */
        internal struct SearchNode {
            public int F;
            public int G;
            public int PIndex;
        }
        #endregion

        #region 
        /**
         * Set of processed search nodes.
         */
        private BitArray closedSetGrid;

        /**
         * Set of unprocessed search nodes.
         */
        private BitArray openSetGrid;
        private MinHeap<int> openSet;

        /**
         * Set of blocked tiles.
         */
        private BitArray blockedTilesGrid;

        /*
         * Used for finding our position in the arrays.
         * Also represent the F and G scores for the nodes.
         */
        private SearchNode[] nodeGrid;
        #endregion

        #region Constructors
        public PathFinder (BitArray blockedTilesGrid, int width, int height) {
            Load (blockedTilesGrid, width, height);
            // Load allocates fresh bit arrays that already start false; clearing keeps the state
            // consistent if Load changes.
            closedSetGrid.SetAll (false);
            openSetGrid.SetAll (false);
        }
        #endregion

        #region functions



        /**
         * Find a path from the start to goal. Uses
         * A* search. Returns a stack of points representing
         * the path. First item on the stack is the start of
         * the path.
         */
        public Stack<Vector2> FindPath (Vector2 start, Vector2 goal) {
            // Only the sets are cleared; node scores left from earlier searches are overwritten
            // before they are read because a node is scored when first entering the open set.
            Reset ();
            int goalIndex = ComputeIndex (ref goal);
            int startIndex = ComputeIndex (ref start);

            nodeGrid[startIndex].G = 0;
            nodeGrid[startIndex].F = ManhattanDist (startIndex, goalIndex);
            nodeGrid[startIndex].PIndex = -1;
            openSet.Insert (startIndex);
            openSetGrid[startIndex] = true;

            while (!openSet.IsEmpty ()) {
                // Grab top node
                int currentIndex = openSet.Remove ();

                // Goal node
                if (currentIndex == goalIndex) {
                    return ReconstructPath (goalIndex);
                }

                closedSetGrid[currentIndex] = true;

                // Grab neighbors for current node
                ArrayList neighbors = GetNeighbors (currentIndex);

                // Check neighbors
                foreach (int neighborIndex in neighbors) {
                    // Skip if node is in closed set
                    if (closedSetGrid[neighborIndex]) {
                        continue;
                    }

                    // Skip if current neighbor is blocked
                    if (blockedTilesGrid[neighborIndex]) {
                        // Blocked tiles are closed on sight so they are not tested again.
                        closedSetGrid[neighborIndex] = true;
                        continue;
                    }

                    // Diagonal steps cost the same 1 as straight steps, while the heuristic is
                    // Manhattan distance, which can exceed the real cost; paths are therefore not
                    // guaranteed shortest.
                    int tentativeG = nodeGrid[currentIndex].G + 1;

                    // If node isn't in open set, or the g score is better
                    // than the previous one, update score and add it to the
                    // open set
                    if (!openSetGrid[neighborIndex] ||
                        tentativeG < nodeGrid[neighborIndex].G) {
                        nodeGrid[neighborIndex].PIndex = currentIndex;
                        nodeGrid[neighborIndex].G = tentativeG;
                        nodeGrid[neighborIndex].F = tentativeG + ManhattanDist (neighborIndex, goalIndex);
                        // A node whose score improves is inserted again rather than updated, so
                        // the heap can hold duplicates; the stale copy is removed later and
                        // expanded again as a closed node's neighbours are skipped.
                        openSet.Insert (neighborIndex);
                        openSetGrid[neighborIndex] = true;
                    }
                }
            }

            // Null means the goal cannot be reached from the start.
            return null;
        }

        /*
         * Remove unnecessary points in the Path.
         */
        public List<Vector2> SmoothPath (Stack<Vector2> path) {
            List<Vector2> result = new List<Vector2> ();

            // The path needs at least two points, otherwise Pop throws on the empty stack.
            Vector2 first = path.Pop ();
            Vector2 second = path.Pop ();

            while (path.Count > 0) {
                Vector2 third = path.Pop ();

                // Skip the second point 
                if (Walkable (first, third)) {
                    // When the first point sees the third in a straight line the middle point is
                    // dropped and first stays as the anchor.
                    second = third; continue;
                } else {
                    result.Add (first);
                    first = second;
                    second = third;
                }
            }
            
            result.Add (first);
            result.Add (second);

            return result;
        }


        /*
         * Check if b is reachable from a by walking
         * in a straight line.
         */
        public bool Walkable (Vector2 a, Vector2 b) {
            int index = ComputeIndex (ref a);

            // x, y delta
            int x = (int)(b.X - a.X);
            int y = (int)(b.Y - a.Y);

            // Directional offsets
            int horz = (x > 0) ? 1 : -1;
            // A vertical step moves one full row in the flat index, hence the multiplication by
            // the width.
            int verti = ((y > 0) ? 1 : -1) * WIDTH;

            // Rise / run
            double scale = Math.Abs (y) / (double)(Math.Abs (x) + 1);
            double error = scale;

            // Vertical
            if (x == 0) {
                for (int i = 0; i < Math.Abs (y); ++i) {
                    index += verti;
                    if (blockedTilesGrid[index]) {
                        return false;
                    }
                }

                // Diagonal
            } else {
                for (int i = 0; i < Math.Abs (x); ++i) {
                    // Vertical steps are taken whenever the accumulated rise passes half a tile,
                    // checking each crossed tile before the next horizontal step.
                    while (error > 0.5) {
                        index += verti;
                        if (blockedTilesGrid[index]) {
                            return false;
                        }
                        error -= 1;
                    }
                    error += scale;
                    index += horz;
                    if (blockedTilesGrid[index]) {
                        return false;
                    }
                }

                // Remaining rise after the last horizontal step is walked off here so the end row
                // is reached and checked.
                while (error > 0.5) {
                    index += verti;
                    if (blockedTilesGrid[index]) {
                        return false;
                    }
                    error -= 1;
                }
            }
            return true;
        }

        #region Load
        public void Load (BitArray blockedTilesGrid) {
            this.blockedTilesGrid = blockedTilesGrid;
        }

        /// <summary>
        /// The grid is stored row-major, so the blocked array must hold width times height bits.
        /// </summary>
        public void Load (BitArray blockedTilesGrid, int width, int height) {
            int size = width * height;
            this.blockedTilesGrid = blockedTilesGrid;
            this.WIDTH = width;
            this.HEIGHT = height;
            this.closedSetGrid = new BitArray (size);
            this.openSetGrid = new BitArray (size);
            this.nodeGrid = new SearchNode[size];
            // The comparer holds the node array, so each new array gets a heap that compares on it.
            this.openSet = new MinHeap<int> (new NodeComparer (this.nodeGrid));
        }
        #endregion

        #region helper methods
        /* Just retracing our steps in FindPath.
         */
        private Stack<Vector2> ReconstructPath (int index) {
            Stack<Vector2> path = new Stack<Vector2> ();

            // The start node has parent -1, which ends the walk; pushing goal first leaves start
            // on top of the stack.
            while (nodeGrid[index].PIndex >= 0) {
                path.Push (ComputeCoord (index));
                index = nodeGrid[index].PIndex;
            }
            path.Push (ComputeCoord (index));
            return path;
        }

        /*
         * Reset all our containers.
         */
        private void Reset () {
            closedSetGrid.SetAll (false);
            openSetGrid.SetAll (false);
            openSet.Clear ();
        }

        /*
         * Computes the index in the tiles array.
         */
        private int ComputeIndex (ref Vector2 coord) {
            // Coordinates are truncated to whole tiles; no bounds check is made.
            return (int)(WIDTH * coord.Y + coord.X);
        }

        private Vector2 ComputeCoord (int index) {
            return new Vector2 {
                Y = index / WIDTH,
                X = index % WIDTH
            };
        }

        /*
         * Computes the squared Euclidean distance 
         */
        private int Dist2 (ref Vector2 a, ref Vector2 b) {
            int x = (int)(b.X - a.X);
            int y = (int)(b.Y - a.Y);
            return x * x + y * y;
        }

        /*
         * Computes the Manhattan distance between 2 indices.
         */
        private int ManhattanDist (int indexA, int indexB) {
            Vector2 a = ComputeCoord (indexA);
            Vector2 b = ComputeCoord (indexB);
            return ManhattanDist (ref a, ref b);
        }

        /*
         * Computes the Manhattan distance between 2 points.
         */
        private int ManhattanDist (ref Vector2 a, ref Vector2 b) {
            return (int)(Math.Abs (b.X - a.X) + Math.Abs (b.Y - a.Y));
        }

        /*
         * Computes the acceptable moves in the grid and returns them
         * as indices.
         * 
         * The order these are pushed onto the stack is important.  We
         * want to search diagonally first, then horizontal-vertical.  Otherwise
         * our values will change - the A* will produce different paths at times,
         * and will often generate redundant nodes.
         */
        private ArrayList GetNeighbors (int index) {
            // Current node position.
            Vector2 curPos = ComputeCoord (index);

            // Conditions to check for neighbors
            Boolean right = curPos.X < WIDTH - 1;
            Boolean left = curPos.X > 0;
            Boolean up = curPos.Y > 0;
            Boolean down = curPos.Y < HEIGHT - 1;

            // Interior tiles take a fast path with all eight neighbours in the same order as the
            // edge case below.
            if (right && left && up && down) {
                int[] set = { index - WIDTH - 1,
                            index - WIDTH,
                            index - WIDTH + 1,
                            index - 1,
                            index + 1,
                            index + WIDTH - 1,
                            index + WIDTH,
                            index + WIDTH + 1
                          };
                return new ArrayList (set);
            }

            ArrayList neighbors = new ArrayList (8);

            // Going down the list from the top row left to right...
            if (up && left) {
                neighbors.Add (index - WIDTH - 1);
            }
            if (up) {
                neighbors.Add (index - WIDTH);
            }
            if (up && right) {
                neighbors.Add (index - WIDTH + 1);
            }
            if (left) {
                neighbors.Add (index - 1);
            }
            if (right) {
                neighbors.Add (index + 1);
            }
            if (down && left) {
                neighbors.Add (index + WIDTH - 1);
            }
            if (down) {
                neighbors.Add (index + WIDTH);
            }
            if (down && right) {
                neighbors.Add (index + WIDTH + 1);
            }

            return neighbors;
        }
        #endregion
        #endregion
    }
}
