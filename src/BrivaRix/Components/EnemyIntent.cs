/*
 * A grid-based enemy plan made of two GridPosition values: one cell to move to and one cell to
 * attack.
 */
using Arch.Core;
using Arch.Core.Extensions;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using BrivaRix.Systems;
using RenderTarget2D = Microsoft.Xna.Framework.Graphics.RenderTarget2D;
using SpriteFont = Microsoft.Xna.Framework.Graphics.SpriteFont;
using BrivaRix.Components.Rendering;
using BrivaRix.Components.Physics;

namespace BrivaRix.Components;

public struct EnemyIntent
{
    public GridPosition Move;
    public GridPosition Attack;
}
