/*
 * Pushes player and enemy entities out of terrain and wall outlines on every fast update. For each
 * such entity it checks a 4×4 block of cells around its cell. It builds each cell's outline from
 * marching-squares indices supplied by the wall health data and treats the entity as a circle of
 * half its collider diameter in the XZ plane. A circle overlapping a segment from its inner side
 * is moved to exactly one radius from the segment along its normal. The inward parts of its
 * velocity and force are then removed, so it slides along the wall.
 */
using System;
using Arch.Core;
using BrivaRix.Components;
using BrivaRix.Components.Enemies;
using BrivaRix.Components.Physics;
using BrivaRix.Scripts;
using Microsoft.Extensions.Configuration;
using Microsoft.Xna.Framework;

namespace BrivaRix.Systems.Physics;

public class WallCollisionSystem : FastUpdateable
{
    private WorldProvider wp;
    private static GridPosition[] deltas;

    public WallCollisionSystem(WorldProvider wp)
    {
        this.wp = wp;
    }

    /// <summary>
    /// Offsets run from -2 to 1 on both axes, 16 in all, so the block reaches two cells back and
    /// one cell forward on each axis.
    /// </summary>
    static WallCollisionSystem()
    {
        deltas = new GridPosition[16];
        int k = 0;
        for (int i = -2; i < 2; i++)
        {
            for (int j = -2; j < 2; j++)
            {
                deltas[k++] = new GridPosition(i,j);
            }
        }
    }


    public void FastUpdate(GameTime gt)
    {
        float deltaTime = gt.GetDeltaTime();
        WallHealth walls = wp.Util.WallHealth;
        bool debug = wp.Config.GetValue<bool>("Debug:DrawColliders");
        QueryDescription q = new QueryDescription().WithAll<Transform,Collider>();
        wp.World.Query(in q, (Entity e, ref Transform t, ref Collider c) =>
        {
            // Only players and enemies are pushed; other collider entities are skipped.
            if (!(e.Has<Player>() || e.Has<Enemy>()))
                return;

            float f = c.Diameter * 0.5f;
            float squaredF2 = f * f;
            // An entity higher than 0.5 counts as above the walls, so only terrain outlines apply
            // to it.
            bool aboveWall = t.Position.Y > 0.5f;

            bool isEnemy = e.Has<Enemy>();

            GridPosition center = new GridPosition(t.Position);
            foreach (GridPosition delta in deltas)
            {
                GridPosition gridPosition = center + delta;

                Vector2 gridOffset = gridPosition.ToVector2()+new Vector2(0.5f,0.5f);

                var terrainCollisions = 0;

                    // Terrain and wall indices are combined bitwise, so one marching-squares shape
                    // holds both outlines; the terrain index also depends on whether the entity is
                    // an enemy.
                    terrainCollisions |= 
                    walls.TerrainCollisionMSIndex(gridPosition, isEnemy);
                if (!aboveWall)
                    terrainCollisions |= 
                    walls.WallCollisionMSIndex(gridPosition, 0);
                

                foreach (Line2 collision in MarchingSquares.Get(terrainCollisions).Collisions)
                {
                    Vector2 position = new Vector2(t.Position.X, t.Position.Z);

                    // For each collision line of the square, test collision
                    Vector2 from;
                    Vector2 to = collision.From;
                    from = to;
                    to = collision.To;

                    // Segment ends are shifted by the cell coordinates plus half a cell into world
                    // XZ.
                    from += gridOffset;
                    to += gridOffset;
                        
                        if(debug)
                            wp.Archetype.Shot.CreateTracer(from,to,Color.Black);

                    // t2 projects the entity centre onto the segment; outside [0, 1] the foot of
                    // the perpendicular lies past an end and the segment is ignored.
                    float t2 = Vector2.Dot(position - from, to - from) / (to - from).LengthSquared();
                    if (t2 < 0 || t2 > 1)
                        continue;

                    Vector2 hitPoint = from + t2 * (to - from);

                    // The sign of the 2D cross of the segment direction and the offset from its
                    // end gives the side; a positive value is the side away from the normal, so
                    // each segment pushes from one side only.
                    bool outside = (to.Y - from.Y) * (position.X - to.X) - (to.X - from.X) * (position.Y - to.Y) > 0;

                    if (outside)
                        continue;

                    Vector2 diff = hitPoint - position;

                    // No overlap unless the perpendicular distance is below the radius.
                    if (diff.LengthSquared() >= squaredF2)
                        continue;

                    if (e.Has<Projectile>())
                    {
                        ref Projectile projectile = ref e.Get<Projectile>();
                        projectile.LastCollision = e;
                    }

                    // Left perpendicular of from→to in XZ. Example: segment (0,0)→(1,0) gives
                    // normal (0,0,1); an entity at (0.5,0.2) with radius 0.3 projects at t2 = 0.5,
                    // lies 0.2 away and is moved to (0.5,0.3).
                    Vector3 normal3 = new Vector3(from.Y - to.Y, 0, to.X - from.X);
                    normal3.Normalize();

                    // Height is kept. Each later segment re-reads the moved position at the top of
                    // the loop.
                    t.Position = new Vector3(hitPoint.X, t.Position.Y, hitPoint.Y) + (normal3 * f);


                    if (e.Has<Inertia>())
                    {
                        ref Inertia inertia = ref e.Get<Inertia>();
                        // Only a component pointing into the wall, negative along the normal, is
                        // removed; motion away from or along the wall is kept.
                        float dot = Vector3.Dot(normal3, inertia.Velocity);
                        if(dot < 0)
                            inertia.Velocity -= dot * normal3;
                    }

                    if (e.Has<Forces>())
                    {
                        ref Forces forces = ref e.Get<Forces>();
                        float dot = Vector3.Dot(normal3, forces.Force);
                        if(dot < 0)
                            forces.Force -= dot * normal3;
                    }
                }
            }
        });
    }
}
