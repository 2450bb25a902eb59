/*
 * Two state-machine states, IdleState and InitState, that behave the same way. Enter stores the
 * world provider and zeroes the timer. Execute adds each frame's elapsed milliseconds to
 * TimeInStateInMs. CheckTransitions returns null instead of a state object, so neither state
 * offers a next state by itself.
 */
using Arch.Buffer;
using Arch.Core;
using BrivaRix.Systems;
using Microsoft.Xna.Framework;
using System;

namespace BrivaRix.Components.FSM.States
{
    public class IdleState : IState
    {
        private WorldProvider worldProvider;

        public Color Color => Color.White;

        public string Name => "IdleState";

        public string Description => "The entity is idle";

        public int TimeInStateInMs { get; set; }

        public void Enter(Entity entity, WorldProvider wp)
        {
            this.worldProvider = wp;
            this.TimeInStateInMs = 0;
            Console.WriteLine("Entering Idle State");
        }

        /// <summary>
        /// Returns null, whereas AttackState and DigState return a new IdleState from this method.
        /// </summary>
        public IState CheckTransitions(Entity entity)
        {
            return null;
        }

        /// <summary>
        /// Elapsed time is cast to int, which drops the fraction each frame: a 16.67 ms frame adds
        /// 16, so the total runs behind real time over many frames.
        /// </summary>
        public void Execute(Entity entity, GameTime gameTime, CommandBuffer cmd)
        {
            // Update the time in state
            this.TimeInStateInMs += (int)gameTime.ElapsedGameTime.TotalMilliseconds;

            Console.WriteLine("Executing Idle State");
        }

        public void Exit(Entity entity)
        {
            Console.WriteLine("Exiting Idle State");
        }
    }

    /// <summary>
    /// Same behaviour as IdleState, and it reports the name InitialState. It has its own timer and
    /// world-provider field.
    /// </summary>
    public class InitState : IState
    {
        private WorldProvider worldProvider;

        public Color Color => Color.White;

        public string Name => "InitialState";

        public string Description => "The entity is initializing";

        public int TimeInStateInMs { get; set; }

        public void Enter(Entity entity, WorldProvider wp)
        {
            this.worldProvider = wp;
            this.TimeInStateInMs = 0;
            Console.WriteLine("Entering Idle State");
        }

        public IState CheckTransitions(Entity entity)
        {
            return null;
        }

        /// <summary>
        /// Truncates elapsed time the same way as IdleState: a 16.67 ms frame adds 16 ms.
        /// </summary>
        public void Execute(Entity entity, GameTime gameTime, CommandBuffer cmd)
        {
            // Update the time in state
            this.TimeInStateInMs += (int)gameTime.ElapsedGameTime.TotalMilliseconds;

            Console.WriteLine("Executing Idle State");
        }

        public void Exit(Entity entity)
        {
            Console.WriteLine("Exiting Idle State");
        }
    }
}
