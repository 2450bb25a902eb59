/*
 * Loads the numbered model files for each NamedMesh at content load and keeps their MeshIds. Each
 * frame it gives entities that have a NamedMesh a MeshId pointing at the first of those models.
 * Each NamedMesh maps to a path prefix, and loading tries prefix+0, prefix+1 and onward until a
 * load fails. After the meshes, a background task voxelizes the first .fbx of most named meshes
 * into the static ExplosionVoxels map. Other code can read that map while it is still filling.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Arch.Core;
using Arch.Core.Extensions;
using BrivaRix.Components;
using BrivaRix.Components.Rendering;
using BrivaRix.Scripts;
using Microsoft.Extensions.Configuration;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using SixLabors.ImageSharp.PixelFormats;

namespace BrivaRix.Systems;

public class MeshManager : Loadable, Updateable
{
    private readonly WorldProvider wp;
    public MeshManager(WorldProvider wp)
    {
        this.wp = wp;
    }

    /// <summary>
    /// Every enum value needs an entry, because LoadContent looks up each NamedMesh value here and
    /// a missing key throws. Values that share a prefix, such as Attacker and UntexturedCube or Two
    /// and Two_hack, each run their own load of those paths.
    /// </summary>
    private readonly Dictionary<NamedMesh, string> _meshPathPrefixes = new()
    {
        {NamedMesh.None, "Models/None/none_"},
        {NamedMesh.Attacker, "Models/UntexturedCube/static/cube_"},
        {NamedMesh.Wall, "Models/Wall/static/wall_"},
        { NamedMesh.UntexturedPlane, "Models/UntexturedPlane/static/plane_" },
        { NamedMesh.UntexturedCube, "Models/UntexturedCube/static/cube_" },
        { NamedMesh.UntexturedCircle, "Models/UntexturedCircle/static/circle_" },
        { NamedMesh.UntexturedSphere, "Models/UntexturedSphere/Sphere_" },
        { NamedMesh.AimCircle, "Models/AimCircle/static/aim_circle_" },
        { NamedMesh.RecycleCursor, "Models/RecycleCursor/Recycle_" },
        { NamedMesh.Tower, "Models/Tower/static/tower_" },
        { NamedMesh.BaseCore, "Models/BaseCore/static/basecore_" },
        { NamedMesh.SimpleBall, "Models/SimpleBall/static/simpleball_" },
        { NamedMesh.AnimeGirl, "Models/AnimeGirl/static/animegirl_" },
        { NamedMesh.Missile, "Models/Missile/static/missile_" },
        { NamedMesh.Ananade, "Models/Weapons/Ananade/Ananade_" },
        { NamedMesh.Pomegrenade, "Models/Weapons/Pomegrenade/Pomegrenade_" },
        { NamedMesh.Level1, "Levels/1/model_" },
        { NamedMesh.Level01, "Models/Levels/Level01/static/World_" },
        { NamedMesh.MainRock, "Models/MainRock/static/mainrock_"},
        { NamedMesh.Parasoil, "Models/Parasoil/static/parasoil_"},
        { NamedMesh.Towel01, "Models/Towel/static/towel01_" },
        { NamedMesh.Towel02, "Models/Towel/static/towel02_" },
        { NamedMesh.Towel03, "Models/Towel/static/towel03_" },
        { NamedMesh.Towel04, "Models/Towel/static/towel04_" },
        { NamedMesh.Towel05, "Models/Towel/static/towel05_" },
        { NamedMesh.Towel06, "Models/Towel/static/towel06_" },
        { NamedMesh.Towel07, "Models/Towel/static/towel07_" },
        { NamedMesh.Towel08, "Models/Towel/static/towel08_" },
        { NamedMesh.Boat01, "Models/Boat/static/boat01_"},
        { NamedMesh.Boat02, "Models/Boat/static/boat02_"},
        { NamedMesh.Boat03, "Models/Boat/static/boat03_"},
        { NamedMesh.BeachBall01, "Models/BeachBall/static/beachball01_"},
        { NamedMesh.ExplosiveBarrel_Small, "Models/ExplosiveBarrel/static/explosivebarrell_small_"},
        { NamedMesh.DeckChair, "Models/DeckChair/static/deckchair_"},
        { NamedMesh.One, "Models/Numbers/static/one_"},
        { NamedMesh.Two, "Models/Numbers/static/two_"},
        { NamedMesh.Two_hack, "Models/Numbers/static/two_"},
        { NamedMesh.Three, "Models/Numbers/static/three_"},
        { NamedMesh.Four, "Models/Numbers/static/four_"},
        { NamedMesh.Five, "Models/Numbers/static/five_"},
        { NamedMesh.Six, "Models/Numbers/static/six_"},
        { NamedMesh.Seven, "Models/Numbers/static/seven_"},
        { NamedMesh.Eight, "Models/Numbers/static/eight_"},
        { NamedMesh.Nine, "Models/Numbers/static/nine_"},
        { NamedMesh.Zero, "Models/Numbers/static/zero_"},
        { NamedMesh.Palmtree, "Models/Palmtree/Palmtree_"},
        { NamedMesh.SharkFin, "Models/SharkFin/static/sharkfin_"},
        { NamedMesh.Crab, "Models/Enemies/Crab/Crab_"},
        { NamedMesh.CrabBody, "Models/Enemies/Crab/Body_"},
        { NamedMesh.CrabLeg, "Models/Enemies/Crab/Leg_"},
        { NamedMesh.Seahorse, "Models/Enemies/Seahorse/Seahorse_"},
        { NamedMesh.Giorgio, "Models/Enemies/Turtle/Giorgio_"},
        { NamedMesh.LaBomba, "Models/Enemies/Turtle/C4_" },
        { NamedMesh.Puffer, "Models/Enemies/Puffer/SillyPuffer_"},
        { NamedMesh.Bar, "Models/Bar/static/bar_"},
        { NamedMesh.TowerCore, "Models/TowerCore/static/towercore_"},
        { NamedMesh.CoordinateAxis, "Models/CoordinateAxis/CoordinateAxis_"},
        { NamedMesh.CheckerboardPlane, "Models/CheckerboardPlane/CheckerboardPlane_"},
        { NamedMesh.Player, "Models/Player/Player_"},
        { NamedMesh.TurretBase, "Models/Turret/static/turret_base_"},
        { NamedMesh.TurretGun, "Models/Turret/static/turret_gun_"},
        { NamedMesh.TeneTurretGun, "Models/Turret/static/teneturret_gun_"},
        { NamedMesh.TurretDestroyed, "Models/Turret/static/turret_destroyed_"},
        { NamedMesh.TurretFlameTest, "Models/Turret/animated/turret_flame_"},
        { NamedMesh.Heal, "Models/Heal/static/heal_"},
        { NamedMesh.TurretElectric, "Models/Turret/static/turret_electric_"},
        { NamedMesh.SandBucket_1, "Models/SandBucket/static/sand_bucket_"},
        { NamedMesh.SandBucket_2, "Models/SandBucket/static/sand_bucket_2_"},
        { NamedMesh.Slippers1, "Models/Slippers/static/slipper1_"},
        { NamedMesh.Slippers2, "Models/Slippers/static/slipper2_"},
        {NamedMesh.Surboard_1, "Models/Surfboard/static/surfboard_1_"},
        {NamedMesh.Surboard_2, "Models/Surfboard/static/surfboard_2_"},
        {NamedMesh.Surboard_3, "Models/Surfboard/static/surfboard_3_"},
        {NamedMesh.Surboard_4, "Models/Surfboard/static/surfboard_4_"},
        {NamedMesh.Surboard_5, "Models/Surfboard/static/surfboard_5_"},
        {NamedMesh.Surboard_6, "Models/Surfboard/static/surfboard_6_"},
        {NamedMesh.Surboard_7, "Models/Surfboard/static/surfboard_7_"},
        {NamedMesh.Surboard_8, "Models/Surfboard/static/surfboard_8_"},
        {NamedMesh.Firepit, "Models/Firepit/static/firepit_"},
        {NamedMesh.Torch, "Models/Torch/static/torch_"},
        {NamedMesh.Bush, "Models/Bush/static/bush_"},
        {NamedMesh.BannerHoldAtBay, "Models/Bannerlogo/static/holdatbay_"},
        {NamedMesh.BannerTwo, "Models/Bannerlogo/static/2_"},
        {NamedMesh.PlayerLaying, "Models/PlayerLaying/static/PlayerLaying_"},
        {NamedMesh.Cactus, "Models/Cactus/static/cactus_"}
    };

    /// <summary>
    /// Holds the MeshIds for each NamedMesh in file index order, so element 0 comes from prefix+0.
    /// </summary>
    private readonly Dictionary<NamedMesh, List<MeshId>> _models = new();

    public void LoadContent(ContentManager Content)
    {
        var sw = new System.Diagnostics.Stopwatch();
        sw.Start();
        // Loading follows enum order. The first value whose index-0 file fails to load stops
        // LoadContent with an exception naming its prefix.
        foreach (var nm in Enum.GetValues<NamedMesh>())
        {
            var meshList = GetMeshesInFolder(wp, _meshPathPrefixes[nm]);
            _models[nm] = meshList;
            if (meshList.Count == 0)
                throw new Exception("No meshes found for " + nm.ToString() + ". Path prefix: " + _meshPathPrefixes[nm]);
        }

        Console.WriteLine($"[{GetType().Name}] Meshes loaded.");

        foreach (var nm in _models.Keys)
            Console.WriteLine($"[{GetType().Name}] NamedMesh: {nm.ToString()} - {_models[nm].Count} meshes");

        // LoadExplosionVoxels returns once its task is started, so the time and
        // ExplosionVoxels.Count logged below cover only the voxel work finished by then.
        LoadExplosionVoxels();
        sw.Stop();
        Console.WriteLine($"Explosion voxels loaded for: {ExplosionVoxels.Count} named meshes, took {(int)sw.Elapsed.TotalMilliseconds}ms");
    }

    public void LoadExplosionVoxels()
    {
        // Runs on the thread pool; ExplosionVoxels is a ConcurrentDictionary, so writes here can
        // overlap reads elsewhere.
        Task.Run(() => {
            var voxelizer = new TriangleVoxelizer();
            // A missing key reads as false, and false ends the task on the first loop pass without
            // voxelizing anything.
            var shouldLoad = wp.Config.GetValue<bool>("Game:LoadExposions");
            foreach (var nm in _models.Keys)
            {
                if (!shouldLoad) return;

                if (nm == NamedMesh.Level01) continue;
                if (nm == NamedMesh.MainRock) continue;

                // Only file index 0 is voxelized, read as an .fbx under Content, e.g.
                // Content/Models/Tower/static/tower_0.fbx.
                var subPath = _meshPathPrefixes[nm] + "0.fbx";

                var voxels = voxelizer.GetVoxels(System.IO.Path.Combine("Content", subPath));

                // A null result leaves that mesh out of ExplosionVoxels.
                if (voxels != null)
                {
                    Console.WriteLine($"[{GetType().Name}] Explosion voxels loaded for: {nm.ToString()}");
                    ExplosionVoxels[nm] = voxels;
                }
            }
        });
    }

    public void Update(GameTime gt)
    {
        // Gives a default MeshId to every entity that has a NamedMesh but no MeshId yet, so the
        // query below covers it in the same frame.
        var queryAnyMesh = new QueryDescription().WithAll<NamedMesh>().WithNone<MeshId>();
        wp.World.Add(queryAnyMesh, new MeshId());

        var query = new QueryDescription().WithAll<NamedMesh, MeshId>();
        wp.World.Query(query, (Entity entity, ref NamedMesh nm, ref MeshId mesh) =>
        {
            // Rewritten from index 0 every frame, so a different MeshId.Id set elsewhere on an
            // entity with a NamedMesh is replaced on the next Update.
            mesh.Id = _models[nm][0].Id;
        });
    }

    public static List<MeshId> GetMeshesInFolder(WorldProvider wp, string pathPrefix)
    {
        List<MeshId> ret = [];
        // The loop has no upper bound and ends only when LoadMesh throws. Numbering must start at
        // 0 with no gaps, because files after a gap are never loaded. Any load error, not just a
        // missing file, ends the list at that point.
        for (int i = 0;; i++)
        {
            try
            {
                var path = pathPrefix + i.ToString();
                Console.WriteLine($"[{wp.GetType().Name}] Loading mesh: {path}");
                ret.Add(wp.MeshLoader.LoadMesh(path));
            }
            catch(Exception _)
            {
                break;
            }
        }

        return ret;
    }

    /// <summary>
    /// Both lookups throw for a value not yet in _models, as happens before LoadContent.
    /// NamedMeshToId also throws when idx is at or past the count.
    /// </summary>
    public int NamedMeshCount(NamedMesh nm) { return _models[nm].Count; }
    public MeshId NamedMeshToId(NamedMesh nm, int idx = 0) { return _models[nm][idx]; }

    /// <summary>
    /// Maps each NamedMesh to voxel colors keyed by grid position. It is static, so every
    /// MeshManager shares it, and it is filled by the background task.
    /// </summary>
    public static System.Collections.Concurrent.ConcurrentDictionary<NamedMesh, Dictionary<Vector3Int, Rgba32>> ExplosionVoxels = new();
}
