/*
 * Builds wall visuals by marching squares each frame. LoadContent fills a table of 16 corner keys
 * in two alternating variants, where some keys reuse another key's mesh with a quarter-turn
 * rotation, and also loads the rubble meshes. Update collects every corner touched by a wall,
 * samples a key per corner for four stacked layers at rising health thresholds, and queues one
 * transform and mesh per instance. Existing WallMesh entities are overwritten from that queue.
 * Surplus entities are destroyed through the command buffer, and any missing ones are created, so
 * the entity pool grows and shrinks with the wall shape.
 */
using Arch.Buffer;
using Arch.Core;
using BrivaRix.Components;
using BrivaRix.Components.Rendering;
using BrivaRix.Scripts;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace BrivaRix.Systems;

public partial class WallMeshSystem : Loadable, Updateable
{
    private WorldProvider wp;

    /// <summary>
    /// A mesh paired with the rotation it must be drawn with.
    /// </summary>
    struct RotatedMesh
    {
        public MeshId Mesh;
        public Quaternion Rot;
    }

    /// <summary>
    /// Indexed [variant A/B, marching-squares key 0–15].
    /// </summary>
    private RotatedMesh[,] meshes;
    private MeshId[] rubble;
    
    public WallMeshSystem(WorldProvider wp)
    {
        this.wp = wp;
        cmd = new(Core.BufferSize);
    }

    /// <summary>
    /// Collects destroys made during a query, since entities are not removed while the world is
    /// being iterated.
    /// </summary>
    private CommandBuffer cmd;

    private Quaternion Turns(int ninetyDegreeTurns)
    {
        // Tips the model by -90° about Right into base orientation, then applies n quarter turns
        // about Up.
        var toBase = Quaternion.CreateFromAxisAngle(Vector3.Right, -90f.Deg());
        return Quaternion.CreateFromAxisAngle(Vector3.Up, 90f.Deg()*ninetyDegreeTurns)*toBase;
    }
    
    public void LoadContent(ContentManager Content)
    {
        meshes = new RotatedMesh[2, 16];
        
        for (int key = 0; key < 16; key++)
        {
            var variant = MarchingSquares.Get(key);
            
            // Keys 0 and 15 load a single mesh with no A/B suffix.
            var singleNoReplacement = key is 0 or 0b1111;

            for (int AB = 0; AB < 2; AB++)
            {
                if (variant.MeshIndex == key)
                {
                    var A = singleNoReplacement ?  "" : new[]{ "A", "B"}[AB];
                    meshes[AB, key].Mesh = wp.MeshLoader.LoadMesh($"Models/Wall/Tiles/Wall{key}{A}");
                }
                else
                {
                    // replace mesh by different wall
                    meshes[AB, key].Mesh = meshes[AB, variant.MeshIndex].Mesh; 
                }
                meshes[AB, key].Rot = Turns(variant.Rotation);
            }
        }

        rubble = new MeshId[3];

        for (int i = 0; i < rubble.Length; i++)
        {
            rubble[i] = wp.MeshLoader.LoadMesh($"Models/Wall/Rubble/Rubble{i}");
        }
    }

    HashSet<GridPosition> locs = new();
    
    private Queue<(Transform, MeshId)> instances = new();
    
    public void Update(GameTime gt)
    {
        instances.Clear();
        locs.Clear();
        
        var wallQuery = new QueryDescription()
            .WithAll<GridPosition, Wall>();
        wp.World.Query(in wallQuery, (Entity entity, ref GridPosition pos, ref Wall w)=>
        {
            // Adds the cell and its three +1 neighbours. The set removes corners shared by
            // neighbouring walls.
            locs.Add(pos);
            locs.Add(pos+new GridPosition(1, 0));
            locs.Add(pos+new GridPosition(1, 1));
            locs.Add(pos+new GridPosition(0, 1));
        });
        
        for (int layer = 0; layer < 4; layer++)
        {
            var y = layer * 0.3f;
            var ab = layer & 1;
            // The threshold grows per layer. With MaxHealth 100, layers 0 to 3 need 0, 25, 50 and
            // 75, so damaged walls lose their upper layers.
            var h = wp.Util.WallHealth.MaxHealth / 4 * layer;
            foreach (var loc in locs)
            {
                var loc2 = loc + new GridPosition(-1, -1);
        
                // find biomesh index
                var key = wp.Util.WallHealth.WallCollisionMSIndex(loc2, h);
                Quaternion rot;
                MeshId mesh;
                if (key == 0)
                {
                    if (layer > 0)
                        continue;
                    // no wall
                    var o = (loc2.GetHashCode() >>> 1) % (rubble.Length * 4);
                    mesh = rubble[o >> 2];
                    rot = Turns(o & 0b11);
                }
                else
                {
                    mesh = meshes[ab, key].Mesh;
                    rot = meshes[ab, key].Rot;
                }
                
                instances.Enqueue((new Transform
                {
                    Position = new (loc2.X + 0.5f, y, loc2.Y + 0.5f),
                    Rotation = rot,
                }, mesh));
            }
        }
        
        var query = new QueryDescription()
            .WithAll<Transform, MeshId, WallMesh>();

        // Reuses pooled entities in query order. Once the queue is empty, every leftover entity is
        // marked for destruction.
        wp.World.Query(in query, (Entity e, ref Transform tf, ref MeshId mi, ref WallMesh wm) =>
        {
            if (instances.Count > 0)
            {
                var (nti, nmi) = instances.Dequeue();
                tf = nti;
                mi = nmi;
            }
            else
            {
                cmd.Destroy(e);
            }
        });
        
        cmd.Playback(wp.World, true);
        
        // Whatever the pool could not hold becomes new entities.
        while (instances.Count > 0)
        {
            var (nti, nmi) = instances.Dequeue();
            var _ = wp.World.Create(nti, nmi, new WallMesh());
        }
    }
}
