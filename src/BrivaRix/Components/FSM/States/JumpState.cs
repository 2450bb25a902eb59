/*
 * State-machine state for jumping. Enter stores the world provider and zeroes the timer.
 * CheckTransitions returns null. Execute advances the timer and reads the entity's JumpCapability.
 */
using Arch.Buffer;
using Arch.Core;
using Arch.Core.Extensions;
using BrivaRix.Components.FSM.Capabilities;
using BrivaRix.Systems;
using Microsoft.Xna.Framework;
using System;

namespace BrivaRix.Components.FSM.States
{
    public class JumpState : IState
    {
        private WorldProvider wp;
       

        public Color Color => Color.Blue;

        public string Name => "Jump";

        public string Description => "The entity is jumping";

        public int TimeInStateInMs { get; set; }

        public void Enter(Entity entity, WorldProvider wp)
        {
            this.wp = wp;
            TimeInStateInMs = 0;
            Console.WriteLine("Entering Jump State");
        }

        public IState CheckTransitions(Entity entity)
        {
            return null;
        }

        public void Execute(Entity entity, GameTime gameTime, CommandBuffer cmd)
        {
            // Update the time in state
            this.TimeInStateInMs += gameTime.ElapsedGameTime.Milliseconds;
            // Takes the entity's JumpCapability by reference from component storage, so the entity
            // is expected to carry one, and writes through this variable change the stored
            // component.
            ref var jumpCapability = ref entity.Get<JumpCapability>();

            Console.WriteLine("Executing Jump State");
        }

        public void Exit(Entity entity)
        {
            Console.WriteLine("Exiting Jump State");
        }
    }
}
