/*
 * Declares a three-value enum, Source, Target and Current, in the global namespace.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

public enum FadeCancelOptions
{
    Source, Target, Current
}
