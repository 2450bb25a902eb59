/*
 * Keeps each entity's displayed mesh in step with whether it is alive. Entities with an
 * AliveDeadMesh get a NamedMesh if they lack one. That NamedMesh is then overwritten every update
 * with the alive variant, or with the dead variant once the entity carries Dead.
 */
namespace BrivaRix.Systems;

public class AliveDeadMeshSwapper : Updateable
{
    private WorldProvider wp;

    public AliveDeadMeshSwapper(WorldProvider wp)
    {
        this.wp = wp;
    }

    public void Update(Microsoft.Xna.Framework.GameTime gameTime)
    {
        Arch.Core.QueryDescription qd = new Arch.Core.QueryDescription().WithAll<Components.Rendering.AliveDeadMesh>()
            .WithNone<Components.Rendering.NamedMesh>();

        // This runs first so the two queries below, which require NamedMesh, also reach entities
        // that had none until now.
        wp.World.Add<Components.Rendering.NamedMesh>(qd, Components.Rendering.NamedMesh.None);

        qd = new Arch.Core.QueryDescription().WithAll<Components.Rendering.NamedMesh, Components.Rendering.AliveDeadMesh>()
            .WithNone<Components.Hitpoints.Dead>();
        wp.World.Query(in qd, (Arch.Core.Entity e, ref Components.Rendering.NamedMesh nm, ref Components.Rendering.AliveDeadMesh adm) => { nm = adm.Alive; });

        qd = new Arch.Core.QueryDescription().WithAll<Components.Rendering.NamedMesh, Components.Rendering.AliveDeadMesh, Components.Hitpoints.Dead>();
        wp.World.Query(in qd, (Arch.Core.Entity e, ref Components.Rendering.NamedMesh nm, ref Components.Rendering.AliveDeadMesh adm, ref Components.Hitpoints.Dead b) => { nm = adm.Dead; });
    }
}
