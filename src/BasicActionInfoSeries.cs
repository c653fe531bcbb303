/*
 * A subclass of Action.Series whose constructor only runs the base constructor.
 */
using System;

namespace Windows_Game_2010_01_23
{
    public class BasicActionInfoSeries : Action.Series
    {
        public BasicActionInfoSeries() : base()
        {

        }
    }
}
