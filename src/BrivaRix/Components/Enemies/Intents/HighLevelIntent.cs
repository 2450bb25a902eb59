/*
 * The top-level enemy goal: a kind of target and a position. The position is a
 * System.Numerics.Vector3, not the XNA Vector3 that the lower intents use.
 */
using Arch.Core;
using BrivaRix.Components.Hitpoints;
using BrivaRix.Components.Rendering;
using BrivaRix.Components.Time;
using BrivaRix.Systems;
using Microsoft.Xna.Framework;

namespace BrivaRix.Components.Enemies.Intents;

public enum HighLevelIntentType
{
    None, Position, Core, Player, Tower
}
public struct HighLevelIntent
{
    public HighLevelIntentType IntentType;
    public System.Numerics.Vector3 TargetPosition;
}
