/*
 * Draws a right-aligned readout of frame rate, total game time and last frame time in the
 * bottom-right corner of the viewport. The font comes from Game1 in LoadContent. LoadSpriteBatch
 * must supply the sprite batch before the first Draw.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Windows_Game_2010_01_23
{
    public class FPS : DrawableGameComponent
    {
        private SpriteBatch spriteBatch;
        private SpriteFont spriteFont;
        private Game1 game1;
        
        public FPS(Game game) : base(game)
        {
            // The cast requires the hosting game to be a Game1, whose LoadSpriteFont supplies the
            // font.
            this.game1 = (Game1) game;
        }

        protected override void LoadContent()
        {
            spriteFont = game1.LoadSpriteFont("SpriteFont1");
            base.LoadContent();
        }

        public override void Draw(GameTime gameTime)
        {
            Color color = Color.HotPink;
            LoadContent();
            
            spriteBatch.Begin();

            Vector2 FPSTextSize, TotalTimeTextSize, ElapsedTimeTextSize, textPosition;
            
            // Frame rate is the inverse of the last frame's duration, padded to 16 characters with
            // seven decimals. A frame of 1/60 s prints 60.0000000.
            string FPSText = "fps: " + string.Format("{0,16:0.0000000}", (1 / gameTime.ElapsedGameTime.TotalSeconds));
            string TotalTimeText = "total time: " + gameTime.TotalGameTime;
            string ElapsedTimeText = "elapsed time: " + gameTime.ElapsedGameTime;
            
            TotalTimeTextSize = spriteFont.MeasureString(TotalTimeText);
            // Lines stack upward from the bottom edge: total time sits at the bottom, elapsed time
            // above it and frame rate on top. Each line is moved left by its own measured width.
            textPosition = new Vector2(GraphicsDevice.Viewport.Width - TotalTimeTextSize.X, GraphicsDevice.Viewport.Height - TotalTimeTextSize.Y);
            spriteBatch.DrawString(spriteFont, TotalTimeText, textPosition, color);
            
            ElapsedTimeTextSize = spriteFont.MeasureString(ElapsedTimeText);
            textPosition = new Vector2(GraphicsDevice.Viewport.Width - ElapsedTimeTextSize.X, textPosition.Y - ElapsedTimeTextSize.Y);
            spriteBatch.DrawString(spriteFont, ElapsedTimeText, textPosition, color);

            FPSTextSize = spriteFont.MeasureString(FPSText);
            textPosition = new Vector2(GraphicsDevice.Viewport.Width - FPSTextSize.X, textPosition.Y - FPSTextSize.Y);
            spriteBatch.DrawString(spriteFont, FPSText, textPosition, color);

            spriteBatch.End();

            base.Draw(gameTime);
        }

        public void LoadSpriteBatch(SpriteBatch sSpriteBatch)
        {
            spriteBatch = sSpriteBatch;
        }
    }
}
