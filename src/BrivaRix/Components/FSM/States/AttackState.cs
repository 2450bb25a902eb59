/*
 * State-machine state for attacking. Enter stores the world provider and zeroes the timer. Every
 * CheckTransitions call returns a new IdleState, and Execute only logs.
 */
using Arch.Buffer;
using Arch.Core;
using BrivaRix.Systems;
using Microsoft.Xna.Framework;
using System;

namespace BrivaRix.Components.FSM.States
{
    public class AttackState : IState
    {
        private WorldProvider wp;

        public Color Color => Color.Red;

        public string Name => "Attacking";

        public string Description => "The entity is attacking";

        public int TimeInStateInMs { get; set; }

        public void Enter(Entity entity, WorldProvider wp)
        {
            this.wp = wp;
            TimeInStateInMs = 0;
            Console.WriteLine("Entering Attack State");
        }

        public IState CheckTransitions(Entity entity)
        {
            // Returns a fresh IdleState on every call, whatever the entity's condition.
            return new IdleState();
        }

        /// <summary>
        /// Unlike IdleState, this does not add elapsed time to TimeInStateInMs, so the timer stays
        /// at zero after Enter.
        /// </summary>
        public void Execute(Entity entity, GameTime gameTime, CommandBuffer cmd)
        {
            Console.WriteLine("Executing Walk State");
        }

        public void Exit(Entity entity)
        {
            Console.WriteLine("Exiting Walk State");
        }
    }
}
