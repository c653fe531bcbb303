using System;

namespace Windows_Game_2010_01_23
{
    /// <summary>
    /// Provides a centralized random number generator for the game.
    /// </summary>
    public static class Randomizer
    {
        /// <summary>
        /// Property to provide internal class access.
        /// </summary>
        public static Random NumGen { get; private set; }

        /// <summary>
        /// Constructor to create the generator
        /// </summary>
        static Randomizer()
        {
            // One shared generator, because separate Random objects made close together may get
            // the same time-based seed.
            NumGen = new Random();
        }
    }
}
