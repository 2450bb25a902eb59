/*
 * Holds only display data for a walking state: a color, a name, a description and a timer. It does
 * not implement IState.
 */
using Arch.Buffer;
using Microsoft.Xna.Framework;
using Arch.Core;
using BrivaRix.Systems;

namespace BrivaRix.Components.FSM.States
{
    public class WalkState
    {
        public Color Color => Color.Green;

        public string Name => "Walking";

        public string Description => "The entity is walking";

        public int TimeInStateInMs { get; set; }
    }
}
