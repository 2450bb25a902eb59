/*
 * A finite-state-machine contract for entity behaviour. It pairs a state enum with an interface
 * whose states are entered with a WorldProvider, executed with the game time and a command buffer,
 * exited, and asked for the state to switch to.
 */
using Arch.Buffer;
using Arch.Core;
using BrivaRix.Systems;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace BrivaRix.Components.FSM;

public enum FSMStateEnum
{
  None,
  Init,
  Idle,
  Walk,
  Attack,
  Dig,
  Jump,
}
public interface IState
{
  public Color Color { get; }
  public string Name { get; }
  public string Description { get; }
  public int TimeInStateInMs { get; set; }

  public void Enter(Entity entity, WorldProvider wp);
  public void Execute(Entity entity, GameTime gameTime, CommandBuffer cmd);
  public void Exit(Entity entity);

  public IState CheckTransitions(Entity entity);

}
