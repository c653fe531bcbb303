using System;

namespace Windows_Game_2010_01_23
{
    public partial class WrappedMap
    {
        protected internal partial class SingletonWrappedMap
        {
            /// <summary>
            /// A ground tile that holds a tile is valid map and is its own canonical tile. An empty
            /// ground tile is a pseudo tile: it stands for the tile reached by wrapping its row and
            /// column into the rectangle that the valid tiles span. Each canonical tile lists itself
            /// first, then every pseudo tile that stands for it. For example, a 4x4 ground layer
            /// with an empty border has valid tiles (1,1) to (2,2), and the pseudo tile (0,0) stands
            /// for (2,2).
            /// </summary>
            private void ConstructMapInfo(TiledMap.TiledLayer groundLayer)
            {
                int minRow = NumRows, minCol = NumCols, maxRow = -1, maxCol = -1;
                for (int row = 0; row < NumRows; ++row)
                {
                    for (int col = 0; col < NumCols; ++col)
                    {
                        mValidMap[row, col] = groundLayer.mapTiles[row, col] != null;
                        if (mValidMap[row, col])
                        {
                            minRow = Math.Min(minRow, row);
                            minCol = Math.Min(minCol, col);
                            maxRow = Math.Max(maxRow, row);
                            maxCol = Math.Max(maxCol, col);
                            mCanonicalTileCoords[row, col] = new RowCol(row, col);
                            AddToList(ref mPseudoMapTileLists[row, col], new RowCol(row, col));
                        }
                    }
                }

                // the pseudo tiles are listed after every canonical tile is in its own list
                for (int row = 0; row < NumRows; ++row)
                {
                    for (int col = 0; col < NumCols; ++col)
                    {
                        if (!mValidMap[row, col])
                        {
                            RowCol canonical = new RowCol(
                                minRow + MathUtility.Modulo(row - minRow, maxRow - minRow + 1),
                                minCol + MathUtility.Modulo(col - minCol, maxCol - minCol + 1));
                            mCanonicalTileCoords[row, col] = canonical;
                            AddToList(ref mPseudoMapTileLists[canonical.Row, canonical.Col], new RowCol(row, col));
                        }
                    }
                }
            }
        }
    }
}
