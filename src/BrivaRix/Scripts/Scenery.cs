/*
 * Fills the Arch ECS world held by a WorldProvider with a fixed beach level, creating one entity
 * per World.Create call. It places a lit firepit and a row of lit torches, two rivers that each
 * feed a waterfall, hand-placed beach props, four explosive barrels, three bobbing boats and two
 * random clusters of palm trees. CreateTorch does the light setup for one torch and CreateScenery
 * calls it for each torch position. Yaw angles for many palms and both tree clusters come from one
 * unseeded Random, so they change on every run. The method finishes with a query that pulls every
 * palm tree down to Y = -1, so it only affects palms that already exist when that query runs.
 */
using Arch.Core;
using BrivaRix.Components;
using BrivaRix.Components.Hitpoints;
using BrivaRix.Components.Physics;
using BrivaRix.Components.Rendering;
using BrivaRix.Systems;
using Microsoft.Xna.Framework;
using System;

namespace BrivaRix.Scripts
{
    /// <summary>
    /// Static helpers only; nothing is stored between calls, so every call adds a new set of
    /// entities to the world it is given.
    /// </summary>
    public class Scenery
    {

        /// <summary>
        /// Creates one torch entity at the given world position; the caller picks the height, and
        /// both callers in this file use Y = -1.
        /// </summary>
        public static void CreateTorch(WorldProvider worldProvider, Vector3 position)
        {
            // A new PointLight is built on each call, so no torch shares its light value with
            // another entity. The orange color (255, 140, 40) and radius 10 match the firepit
            // light below.
            var pl = new PointLight
            {
                LightColor = new Color(255, 140, 40),
                LightIntensity = 1.0f,
                LightRadius = 10.0f,
            };
            // The entity gets a Transform scaled by 2.5, a Prop marker, the Torch mesh, a
            // LigthtFire with base intensity 0.75, base radius 8, flame radius 0.3 and Y offset
            // 3.2, and the point light. The firepit uses a Y offset of 0.2, which suggests the
            // offset sets the flame height relative to the mesh.
            worldProvider.World.Create(
                new Transform(position) { Scale = new Vector3(2.5f) },
                new Prop { },
                NamedMesh.Torch,
                new LigthtFire { BaseLightIntensity = 0.75f, BaseLightRadius = 8.0f, FlameRadius = 0.3f, YOffset = 3.2f },
                pl
                );
        }
        /// <summary>
        /// Grid-style overload that maps integer x and z onto the ground plane at Y = -1. For
        /// example, (82, 16) becomes Vector3(82, -1, 16), the same height the Vector3 calls use.
        /// </summary>
        public static void CreateTorch(WorldProvider wp, int x, int z) => CreateTorch(wp,new Vector3(x, -1, z));

       

        /// <summary>
        /// Builds the whole level in a single pass. Calling it twice creates a second copy of every
        /// entity, because nothing checks for existing scenery.
        /// </summary>
        public static void CreateScenery(WorldProvider worldProvider)
        {

            // Short alias used for the torch and barrel calls; both names refer to the same
            // provider.
            var wp = worldProvider;

            // One unseeded Random supplies the yaw of most palms and the positions of the tree
            // clusters, so these differ from run to run. The boats use their own Random instances
            // instead.
            var r = new Random();
            // This light belongs only to the firepit. It has the same values as a torch light, but
            // the LigthtFire below sets a larger base radius of 12 and base intensity of 0.85.
            var pl = new PointLight
            {
                LightColor = new Color(255, 140, 40),
                LightIntensity = 1.0f,
                LightRadius = 10.0f,
            };

            // The firepit sits at (20, 0, 20) with Y = 0, not -1 like the torches. It has no
            // Collider, Forces or Health, so it only carries visual and light components.
            worldProvider.World.Create(
                new Transform(new Vector3(20, 0, 20)) { Scale = new Vector3(2.5f) },
                new Prop { },
                NamedMesh.Firepit,
                new LigthtFire { BaseLightIntensity = 0.85f, BaseLightRadius = 12.0f, FlameRadius = 0.5f, YOffset = 0.2f },
                pl
                );


            // First group of torches, placed with explicit Vector3 positions at Y = -1 around the
            // western part of the map.
            CreateTorch(wp, new Vector3(15, -1, 15));
            CreateTorch(wp, new Vector3(28, -1, 28));
            CreateTorch(wp, new Vector3(8,-1, 68));
            CreateTorch(wp, new Vector3(18, -1, 68));
            CreateTorch(wp, new Vector3(2, -1, 38));
            CreateTorch(wp, new Vector3(50,-1, 15));
            CreateTorch(wp, new Vector3(37, -1, 67));
            CreateTorch(wp, new Vector3(47, -1, 67));

            // Second group, placed through the integer overload. Every one of these lands at Y =
            // -1 as well, so the two groups sit at the same height.
            CreateTorch(wp, 82,16);
            CreateTorch(wp, 73, 10);
            CreateTorch(wp, 117, 20);
            CreateTorch(wp, 142, 43);
            CreateTorch(wp, 127, 52);
            CreateTorch(wp, 99, 50);
            CreateTorch(wp, 66, 50);

            {
                // The river's downstream edge. The same two points become the waterfall's top
                // edge, so water leaves the river exactly where the fall begins.
                var from1 = new Vector3(17, 12.5f, -12);
                var from2 = new Vector3(24, 12.5f, -12);
                // The river runs along Z from -32 to -12 across X 17 to 24, so it is 20 units long
                // and 7 wide at height 12.5. FromA/ToA share one X and FromB/ToB share the other,
                // so both edges stay parallel.
                worldProvider.World.Create(new River
                {
                    FromA = new Vector3(17, 12.5f, -32),
                    FromB = new Vector3(24, 12.5f, -32),
                    ToA = from1,
                    ToB = from2,
                    WaterFlowRate = 25
                });
                // The waterfall starts at the river's end points and is given flow rate 50, twice
                // the river's 25.
                worldProvider.World.Create(new Waterfall
                {
                    From = from1,
                    To = from2,
                    WaterFlowRate = 50
                });
            }

            {
                // Second river mouth, again shared with its waterfall, here at height 11.2 and 4
                // units wide (X 70 to 74).
                var from1 = new Vector3(70, 11.2f, -17);
                var from2 = new Vector3(74, 11.2f, -17);


                // Runs from Z -35 to -17, 18 units long, with the same flow rate of 25 as the
                // first river.
                worldProvider.World.Create(new River
                {
                    FromA = new Vector3(70, 11.2f, -35),
                    FromB = new Vector3(74, 11.2f, -35),
                    ToA = from1,
                    ToB = from2,
                    WaterFlowRate = 25
                });
                // Uses flow rate 40, lower than the first waterfall's 50, even though both rivers
                // feed it the same 25.
                worldProvider.World.Create(new Waterfall
                {
                    From = from1,
                    To = from2,
                    WaterFlowRate = 40
                }
                );
            }

            {           
                // Start of the first beach row. Each prop here has a Prop marker, Collider(1), an
                // empty Forces, an AliveDeadMesh with only its Alive mesh set, and a Health value.
                var pos = new Vector3(3.75f, 0, 71);

                // Deck chair at (3.75, 0, 71). The row advances along X from here by changing pos
                // in place between creates.
                worldProvider.World.Create(new Transform
                {
                    Position = pos,
                },
                new AliveDeadMesh
                {
                    Alive = NamedMesh.DeckChair,
                },
                new Prop { },
                new Collider(1),
                new Forces { },
                new Health(20)
                );

                // pos.X goes from 3.75 to 5.0 for a parasol. pos is a Vector3 value type, so
                // changing it does not move the chair already created.
                pos.X += 1.25f;
                worldProvider.World.Create(new Transform
                {
                    Position = pos
                },
                new AliveDeadMesh
                {
                    Alive = NamedMesh.Parasoil,
                },
                new Prop { },
                new Collider(1),
                new Forces { },
                new Health(20)
                );


                // 5.0 + 1.25 = 6.25 for the next deck chair, keeping the chair, parasol, chair
                // pattern.
                pos.X += 1.25f;
                worldProvider.World.Create(new Transform
                {
                    Position = pos
                },
                 new AliveDeadMesh
                 {
                     Alive = NamedMesh.DeckChair,
                 },
                new Prop { },
                new Collider(1),
                new Forces { },
                new Health(20)
                );

                // A larger 3-unit step (6.25 to 9.25) leaves a gap before the second chair,
                // parasol, chair group.
                pos.X += 3f;
                worldProvider.World.Create(new Transform
                {
                    Position = pos
                },
                 new AliveDeadMesh
                 {
                     Alive = NamedMesh.DeckChair,
                 },
                new Prop { },
                new Collider(1),
                new Forces { },
                new Health(20)
                );

                // Parasol at X 10.5.
                pos.X += 1.25f;
                worldProvider.World.Create(new Transform
                {
                    Position = pos
                },
                 new AliveDeadMesh
                 {
                     Alive = NamedMesh.Parasoil,
                 },
                new Prop { },
                new Collider(1),
                new Forces { },
                new Health(20)
                );

                // Deck chair at X 11.75, which closes the second group.
                pos.X += 1.25f;
                worldProvider.World.Create(new Transform
                {
                    Position = pos
                },
                 new AliveDeadMesh
                 {
                     Alive = NamedMesh.DeckChair,
                 },
                new Prop { },
                new Collider(1),
                new Forces { },
                new Health(20)
                );


                // This surfboard uses its own fixed position (2, 1.25, 70), so pos is left at
                // 11.75. Its angles work out as yaw 85°, pitch 80° and roll 75° (270 minus 185,
                // 190 and 195), converted to radians for the quaternion. Surfboards get
                // Health(10), half the value used for chairs.
                worldProvider.World.Create(new Transform
                {
                    Position = new Vector3(2f, 1.25f, 70),
                    Rotation = Quaternion.CreateFromYawPitchRoll(MathHelper.ToRadians(270-185), MathHelper.ToRadians(270-190), MathHelper.ToRadians(270-195))
                },
                
                 new AliveDeadMesh
                 {
                     Alive = NamedMesh.Surboard_7,
                 },
                 new Collider(1),
                 new Forces { },
                new Prop { },
                new Health(10)
                );


                // pos continues from 11.75, since the surfboard did not change it, and gives 11.75
                // + 2.5 = 14.25.
                pos.X += 2.5f;
                worldProvider.World.Create(new Transform
                {
                    Position = pos
                },
                 new AliveDeadMesh
                 {
                     Alive = NamedMesh.DeckChair,
                 },
                new Prop { },
                new Collider(1),
                new Forces { },
                new Health(20)
                );

                // Second group, starting at X 14.25, Z 71, tracked in its own vector pos1.
                var pos1 = new Vector3(14.25f, 0, 71);

                // Yaw of 180° turns the PlayerLaying mesh around the vertical axis, while pitch
                // and roll stay at zero.
                worldProvider.World.Create(new Transform
                {
                    Position = pos1,
                    Rotation = Quaternion.CreateFromYawPitchRoll(MathHelper.ToRadians(180), MathHelper.ToRadians(0), MathHelper.ToRadians(0))
                },
                new AliveDeadMesh
                {
                    Alive = NamedMesh.PlayerLaying,
                },
                new Prop { },
                new Collider(1),
                new Forces { },
                new Health(20)
                );



                // Parasol at 14.25 + 1.25 = 15.5.
                pos1.X += 1.25f;
                worldProvider.World.Create(new Transform
                {
                    Position = pos1
                },
                 new AliveDeadMesh
                 {
                     Alive = NamedMesh.Parasoil,
                 },
                new Prop { },
                new Collider(1),
                new Forces { },
                new Health(20)
                );


                // Deck chair at 15.5 + 1.25 = 16.75.
                pos1.X += 1.25f;
                worldProvider.World.Create(new Transform
                {
                    Position = pos1
                },
                 new AliveDeadMesh
                 {
                     Alive = NamedMesh.DeckChair,
                 },
                new Prop { },
                new Collider(1),
                new Forces { },
                new Health(20)
                );



                // A surfboard raised to Y 1.25, with yaw 80°, pitch 110° and roll 110°.
                var pos2 = new Vector3(14, 1.25f, 69);
                worldProvider.World.Create(new Transform
                {
                    Position = pos2,
                    Rotation = Quaternion.CreateFromYawPitchRoll(MathHelper.ToRadians(270-190), MathHelper.ToRadians(270-160), MathHelper.ToRadians(270-160))
                },
                 new AliveDeadMesh
                 {
                     Alive = NamedMesh.Surboard_2,
                 },
                 new Collider(1),
                 new Forces { },
                new Prop { },
                new Health(10)
                );

                // The bar is scaled by 2 and gets Health(50), the highest value among these props
                // along with the beach balls and boats.
                pos2 = new Vector3(4, 0, 64);
                worldProvider.World.Create(new Transform
                {
                    Position = pos2,
                    Scale = new Vector3(2f)
                },
                 new AliveDeadMesh
                 {
                     Alive = NamedMesh.Bar,
                 },
                 new Collider(1),
                 new Forces { },
                new Prop { },
                new Health(50)
                );

                // A surfboard at height 1.5, with yaw 110°, pitch 80° and roll 75°.
                pos2 = new Vector3(7.5f, 1.5f, 64);
                worldProvider.World.Create(new Transform
                {
                    Position = pos2,
                    Rotation = Quaternion.CreateFromYawPitchRoll(MathHelper.ToRadians(270-160), MathHelper.ToRadians(270-190), MathHelper.ToRadians(270-195)),
                },
                 new AliveDeadMesh
                 {
                     Alive = NamedMesh.Surboard_3,
                 },
                 new Collider(1),
                 new Forces { },
                new Prop { },
                new Health(10)
                );


                // Only roll is non-zero here (75°), so this board is tilted sideways while facing
                // the default direction.
                pos2 = new Vector3(0.5f, 0.3f, 64);
                worldProvider.World.Create(new Transform
                {
                    Position = pos2,
                    Rotation = Quaternion.CreateFromYawPitchRoll(MathHelper.ToRadians(0), MathHelper.ToRadians(0), MathHelper.ToRadians(270-195))
                },
                 new AliveDeadMesh
                 {
                     Alive = NamedMesh.Surboard_4,
                 },
                 new Collider(1),
                 new Forces { },
                new Prop { },
                new Health(10)
                );

                // Hand-placed palm at (5, 0, 55) with a fixed yaw of 82°. The final query lowers
                // it to Y = -1.
                pos2 = new Vector3(5, 0, 55); 
                worldProvider.World.Create(new Transform
                {
                    Position = pos2,
                    Rotation = Quaternion.CreateFromYawPitchRoll(MathHelper.ToRadians(270-188), MathHelper.ToRadians(0), MathHelper.ToRadians(0))
                },
                 new AliveDeadMesh
                 {
                     Alive = NamedMesh.Palmtree,
                 },
                 new Collider(1),
                 new Forces { },
                new Prop { },
                new Health(25)
                );


                // Palm with a fixed yaw of 47° (270 − 223).
                pos2 = new Vector3(18, 0, 64);
                worldProvider.World.Create(new Transform
                {
                    Position = pos2,
                    Rotation = Quaternion.CreateFromYawPitchRoll(MathHelper.ToRadians(270-223), MathHelper.ToRadians(0), MathHelper.ToRadians(0))
                },
                 new AliveDeadMesh
                 {
                     Alive = NamedMesh.Palmtree,
                 },
                 new Collider(1),
                 new Forces { },
                new Prop { },
                new Health(25)
                );

                // Barrels are created through the provider's ExplosiveBarrel archetype helper on
                // GridPosition cells, not through World.Create. All four pass the same second
                // argument, 5.
                wp.Archetype.ExplosiveBarrel.CreateBarrel(new GridPosition(26, 24), 5);
                wp.Archetype.ExplosiveBarrel.CreateBarrel(new GridPosition(27, 40), 5);
                wp.Archetype.ExplosiveBarrel.CreateBarrel(new GridPosition(26, 61), 5);
                wp.Archetype.ExplosiveBarrel.CreateBarrel(new GridPosition(50, 19), 5);


                // Third group, tracked in pos3, starting with a towel at (19.25, 0, 70).
                var pos3 = new Vector3(19.25f, 0, 70);

                worldProvider.World.Create(new Transform
                {
                    Position = pos3,
                },
                new AliveDeadMesh
                {
                    Alive = NamedMesh.Towel05,
                },
                new Prop { },
                new Collider(1),
                new Forces { },
                new Health(20)
                );

                // Parasol at 19.25 + 1.25 = 20.5.
                pos3.X += 1.25f;
                worldProvider.World.Create(new Transform
                {
                    Position = pos3
                },
                new AliveDeadMesh
                {
                    Alive = NamedMesh.Parasoil,
                },
                new Prop { },
                new Collider(1),
                new Forces { },
                new Health(20)
                );
                // The beach ball passes its position through the Transform constructor and scales
                // the mesh down to 0.25. Its angles are yaw 75°, pitch 19° and roll 27°.
                pos3 = new Vector3(20.4f, 0, 70.75f);
                worldProvider.World.Create(new Transform(pos3)
                {
                    Scale = new Vector3(0.25f),
                    Rotation = Quaternion.CreateFromYawPitchRoll(MathHelper.ToRadians(270-195), MathHelper.ToRadians(270-251), MathHelper.ToRadians(270-243))
                },
                new AliveDeadMesh
                {
                    Alive = NamedMesh.BeachBall01,
                },
                new Collider(1),
                new Forces { },
                new Prop { },
                new Health(50)
                );

                // pos3 is replaced with a new vector, so the ball's coordinates above do not carry
                // over.
                pos3 = new Vector3(21.75f, 0, 70);
                worldProvider.World.Create(new Transform
                {
                    Position = pos3
                },
                new AliveDeadMesh
                {
                    Alive = NamedMesh.Towel04,
                },
                new Prop { },
                new Collider(1),
                new Forces { },
                new Health(20)
                );

                // Z moves from 70 to 71.5 for a second beach ball, with yaw 75°, pitch 85° and
                // roll 110°.
                pos3.Z += 1.5f;
                worldProvider.World.Create(new Transform(pos3)
                {
                    Scale = new Vector3(0.25f),
                    Rotation = Quaternion.CreateFromYawPitchRoll(MathHelper.ToRadians(270-195), MathHelper.ToRadians(270-185), MathHelper.ToRadians(270-160))
                },
                new AliveDeadMesh
                {
                    Alive = NamedMesh.BeachBall01,
                },
                new Collider(1),
                new Forces { },
                new Prop { },
                new Health(50)
                );

                // Both axes change: X 21.75 → 24.0 and Z 71.5 → 69.0. The towel there is turned
                // 45° (270 − 225).
                pos3.X += 2.25f;
                pos3.Z -= 2.5f;
                worldProvider.World.Create(new Transform
                {
                    Position = pos3,
                    Rotation = Quaternion.CreateFromYawPitchRoll(MathHelper.ToRadians(270-225), MathHelper.ToRadians(0), MathHelper.ToRadians(0))
                },
                new AliveDeadMesh
                {
                    Alive = NamedMesh.Towel08,
                },
                new Prop { },
                new Collider(1),
                new Forces { },
                new Health(20)
                );

                // Scale is set to 1 explicitly and yaw to 42°. Sand buckets get Health(5).
                pos3= new Vector3(7, 0, 72.75f);
                worldProvider.World.Create(new Transform
                {
                    Position = pos3,
                    Scale = new Vector3(1),
                    Rotation = Quaternion.CreateFromYawPitchRoll(MathHelper.ToRadians(270-228), MathHelper.ToRadians(0), MathHelper.ToRadians(0))
                },
                new AliveDeadMesh
                {
                    Alive = NamedMesh.SandBucket_1,
                },
                new Collider(1),
                new Forces { },
                new Prop { },
                new Health(5)
                );

                // A negative angle works as well: −10° yaw turns the bucket the other way from the
                // one above.
                pos3 = new Vector3(10.8f, 0, 72.5f);
                worldProvider.World.Create(new Transform
                {
                    Position = pos3,
                    Scale = new Vector3(1),
                    Rotation = Quaternion.CreateFromYawPitchRoll(MathHelper.ToRadians(-10), MathHelper.ToRadians(0), MathHelper.ToRadians(0))
                },
                new AliveDeadMesh
                {
                    Alive = NamedMesh.SandBucket_2,
                },
                new Collider(1),
                new Forces { },
                new Prop { },
                new Health(5)
                );


                // The slippers are shrunk to 0.3 and turned 27°. Health(2) is the lowest value
                // given to any prop in this method except the second bar. pos3 keeps these
                // coordinates until it is changed again further down.
                pos3 = new Vector3(24.1f, 0, 70.25f);
                worldProvider.World.Create(new Transform
                {
                    Position = pos3,
                    Scale = new Vector3(0.3f),
                    Rotation = Quaternion.CreateFromYawPitchRoll(MathHelper.ToRadians(270-243), MathHelper.ToRadians(0), MathHelper.ToRadians(0))
                },
                new AliveDeadMesh
                {
                    Alive = NamedMesh.Slippers1,
                },
                new Collider(1),
                new Forces { },
                new Prop { },
                new Health(2)
                );


                // Fourth group, tracked in pos4, starting with a towel at (39, 0, 71).
                var pos4 = new Vector3(39, 0, 71);

                worldProvider.World.Create(new Transform
                {
                    Position = pos4,
                },
                new AliveDeadMesh
                {
                    Alive = NamedMesh.Towel01,
                },
                new Prop { },
                new Collider(1),
                new Forces { },
                new Health(20)
                );

                // Parasol at 39 + 1.5 = 40.5, a wider step than the 1.25 used in the other groups.
                pos4.X += 1.5f;
                worldProvider.World.Create(new Transform
                {
                    Position = pos4
                },
                new AliveDeadMesh
                {
                    Alive = NamedMesh.Parasoil,
                },
                new Prop { },
                new Collider(1),
                new Forces { },
                new Health(20)
                );


                // A ball slightly raised to Y 0.25, with yaw 118°, pitch 92° and a direct roll of
                // −75°. It uses Health(5) where the earlier balls use 50.
                pos4 = new Vector3(42.15f, 0.25f, 71.5f);
                worldProvider.World.Create(new Transform(pos4)
                {
                    Scale = new Vector3(0.25f),
                    Rotation = Quaternion.CreateFromYawPitchRoll(MathHelper.ToRadians(270-152), MathHelper.ToRadians(270-178), MathHelper.ToRadians(-75))
                },
                new AliveDeadMesh
                {
                    Alive = NamedMesh.BeachBall01,
                },
                new Collider(1),
                new Forces { },
                new Prop { },
                new Health(5)
                );

                // The position goes through the Transform constructor and only the rotation (yaw
                // 29°) is set in the initializer.
                pos4 = new Vector3(40.7f, 0, 71.25f);
                worldProvider.World.Create(new Transform(pos4)
                {
                    Rotation = Quaternion.CreateFromYawPitchRoll(MathHelper.ToRadians(270-241), MathHelper.ToRadians(0), MathHelper.ToRadians(0))
                },
                new AliveDeadMesh
                {
                    Alive = NamedMesh.SandBucket_2,
                },
                new Collider(1),
                new Forces { },
                new Prop { },
                new Health(5)
                );

                // Towel03 gets Health(10) rather than the 20 used by the other towels.
                pos4 = new Vector3(42, 0, 71);
                worldProvider.World.Create(new Transform
                {
                    Position = pos4,
                },
                new AliveDeadMesh
                {
                    Alive = NamedMesh.Towel03,
                },
                new Prop { },
                new Collider(1),
                new Forces { },
                new Health(10)
                );


                // A board at height 1.5, with yaw 110°, pitch 80° and roll 75°, the same angles as
                // the surfboard by the first bar.
                pos4 = new Vector3(42.95f, 1.5f, 71.25f);
                worldProvider.World.Create(new Transform
                {
                    Position = pos4,
                    Rotation = Quaternion.CreateFromYawPitchRoll(MathHelper.ToRadians(270-160), MathHelper.ToRadians(270-190), MathHelper.ToRadians(270-195))
                },
                 new AliveDeadMesh
                 {
                     Alive = NamedMesh.Surboard_8,
                 },
                new Prop { },
                new Collider(1),
                new Forces { },
                new Health(20)
                );



                // All three parts of pos4 are set one by one, so the Y of 1.5 from the board above
                // does not leak into this one. The result is (37.5, 0, 71).
                pos4.X = 37.5f;
                pos4.Y=0;
                pos4.Z=71;
                // A yaw of 270 − 270 = 0 gives no rotation; the expression keeps the same form as
                // the other angles.
                worldProvider.World.Create(new Transform
                {
                    Position = pos4,
                    Rotation = Quaternion.CreateFromYawPitchRoll(MathHelper.ToRadians(270-270), MathHelper.ToRadians(0), MathHelper.ToRadians(0))
                },
                 new AliveDeadMesh
                 {
                     Alive = NamedMesh.Surboard_6,
                 },
                new Prop { },
                new Collider(1),
                new Forces { },
                new Health(20)
                );



                // pos3 is reused from (24.1, 0, 70.25). Only X and Z change, so Y stays 0 and the
                // second bar stands at (61, 0, 61), scaled by 2 with a 20° yaw. It gets Health(1),
                // unlike the first bar's 50.
                pos3.X = 61;
                pos3.Z = 61;
                worldProvider.World.Create(new Transform
                {
                    Position = pos3,
                    Scale = new Vector3(2f),
                    Rotation = Quaternion.CreateFromYawPitchRoll(MathHelper.ToRadians(270-250), MathHelper.ToRadians(0), MathHelper.ToRadians(0))
                },
                     new AliveDeadMesh
                     {
                         Alive = NamedMesh.Bar,
                     },
                     new Collider(1), 
                     new Forces { },
                     new Prop { },
                    new Health(1)
                    );

                // All three parts are set, giving (64.1, 1.5, 64.1) for a surfboard leaning on the
                // bar, with yaw 110°, pitch 95° and roll 87°.
                pos3.X = 64.1f;
                pos3.Y = 1.5f;
                pos3.Z = 64.1f;
                worldProvider.World.Create(new Transform
                {
                    Position = pos3,
                    Rotation = Quaternion.CreateFromYawPitchRoll(MathHelper.ToRadians(270-160), MathHelper.ToRadians(270-175), MathHelper.ToRadians(270-183)),
                },
                new AliveDeadMesh
                {
                    Alive = NamedMesh.Surboard_7,
                },
                new Prop { },
                new Collider(1),
                new Forces { },
                new Health(20)
                );


                // Only X and Z are set, so Y = 1.5 is carried over from the line above and this
                // board also sits at that height, at (62, 1.5, 64).
                pos3.X = 62;
                pos3.Z = 64;
                worldProvider.World.Create(new Transform
                {
                    Position = pos3,
                    Rotation = Quaternion.CreateFromYawPitchRoll(MathHelper.ToRadians(270-225), MathHelper.ToRadians(270-200), MathHelper.ToRadians(270-195))
                },
                new AliveDeadMesh
                {
                    Alive = NamedMesh.Surboard_6,
                },
                new Prop { },
                new Collider(1),
                new Forces { },
                new Health(20)
                );


                // Fifth run along Z 71. pos4 is fully reset to (47, 0, 71) for a towel.
                pos4.X = 47;
                pos4.Y=0;
                pos4.Z=71;
                worldProvider.World.Create(new Transform
                {
                    Position = pos4,
                },
                new AliveDeadMesh
                {
                    Alive = NamedMesh.Towel02,
                },
                new Prop { },
                new Collider(1),
                new Forces { },
                new Health(20)
                );
                // Parasol at X 48.5, 1.5 units along like the fourth group.
                pos4.X = 48.5f;
                pos4.Y=0;
                pos4.Z=71;
                worldProvider.World.Create(new Transform
                {
                    Position = pos4,
                },
                new AliveDeadMesh
                {
                    Alive = NamedMesh.Parasoil,
                },
                new Prop { },
                new Collider(1),
                new Forces { },
                new Health(20)
                );

                // A ball at height 0.25, with yaw −75°, pitch 81° and roll 5°.
                pos4 = new Vector3(47.15f, 0.25f, 71.25f);
                worldProvider.World.Create(new Transform(pos4)
                {
                    Scale = new Vector3(0.25f),
                    Rotation = Quaternion.CreateFromYawPitchRoll(MathHelper.ToRadians(-75), MathHelper.ToRadians(270-189), MathHelper.ToRadians(5))
                },
                new AliveDeadMesh
                {
                    Alive = NamedMesh.BeachBall01,
                },
                new Collider(1),
                new Forces { },
                new Prop { },
                new Health(5)
                );


                // Towel at X 50, again with Health(10).
                pos4.X = 50;
                pos4.Y=0;
                pos4.Z=71;
                worldProvider.World.Create(new Transform
                {
                    Position = pos4,
                    },
                new AliveDeadMesh
                {
                    Alive = NamedMesh.Towel06,
                },
                new Prop { },
                new Collider(1),
                new Forces { },
                new Health(10)
                );



                // All three angles are 0, which gives the identity quaternion, so this board keeps
                // the mesh's default orientation.
                pos4.X = 45.75f;
                pos4.Y=0;
                pos4.Z=71.25f;
                worldProvider.World.Create(new Transform
                {
                    Position = pos4,
                    Rotation = Quaternion.CreateFromYawPitchRoll(MathHelper.ToRadians(0), MathHelper.ToRadians(0), MathHelper.ToRadians(0)),
                },
                 new AliveDeadMesh
                 {
                     Alive = NamedMesh.Surboard_1,
                 },
                new Prop { },
                 new Collider(1),
                 new Forces { },
                new Health(20)
                );

                // Surfboard at (51.1, 1.5, 71), with yaw 80°, pitch 90° and roll 95°.
                pos4.X = 51.1f;
                pos4.Y = 1.5f;
                pos4.Z = 71;
                worldProvider.World.Create(new Transform
                {
                    Position = pos4,
                    Rotation = Quaternion.CreateFromYawPitchRoll(MathHelper.ToRadians(270-190), MathHelper.ToRadians(270-180), MathHelper.ToRadians(270-175))
                },
                new AliveDeadMesh
                {
                    Alive = NamedMesh.Surboard_5,
                },
                new Prop { },
                new Collider(1),
                new Forces { },
                new Health(20)
                );




                // From here palms get a random yaw: 360 × NextSingle() lies in [0, 360), so each
                // tree faces a random direction. These first few get Health(10), while the later
                // hand-placed palms get 25.
                var pos5 = new Vector3(9, 0, 16);
                worldProvider.World.Create(new Transform(pos5)
                    {
                        Rotation = Quaternion.CreateFromYawPitchRoll(MathHelper.ToRadians(360*r.NextSingle()), 0, 0 )
                    },
                new AliveDeadMesh
                {
                    Alive = NamedMesh.Palmtree,
                },
                new Collider(1),
                new Forces { },
                new Prop { },
                new Health(10)
                );

                pos5 = new Vector3(5, 0, 12);
                worldProvider.World.Create(new Transform(pos5)
                {
                    Rotation = Quaternion.CreateFromYawPitchRoll(MathHelper.ToRadians(360 * r.NextSingle()), 0, 0)
                },
                new AliveDeadMesh
                {
                    Alive = NamedMesh.Palmtree,
                },
                new Collider(1),
                new Forces { },
                new Prop { },
                new Health(10)
                );

                // The palm at (10, 0, 19) gets its own random yaw from the shared Random.
                pos5 = new Vector3(10, 0, 19);
                worldProvider.World.Create(new Transform(pos5)
                    {
                        Rotation = Quaternion.CreateFromYawPitchRoll(MathHelper.ToRadians(360 * r.NextSingle()), 0, 0)
                    },
                new AliveDeadMesh
                {
                    Alive = NamedMesh.Palmtree,
                },
                new Collider(1),
                new Forces { },
                new Prop { },
                new Health(10)
                );

                pos5 = new Vector3(10, 0, 19);
                worldProvider.World.Create(new Transform(pos5)
                    {
                        Rotation = Quaternion.CreateFromYawPitchRoll(MathHelper.ToRadians(360 * r.NextSingle()), 0, 0)
                    },
                new AliveDeadMesh
                {
                    Alive = NamedMesh.Palmtree,
                },
                new Collider(1),
                new Forces { },
                new Prop { },
                new Health(10)
                );

                // A palm far east at (117, 0, 17), next to the torch placed at (117, 20).
                pos5 = new Vector3(117, 0, 17);
                worldProvider.World.Create(new Transform(pos5)
                {
                    Rotation = Quaternion.CreateFromYawPitchRoll(MathHelper.ToRadians(360 * r.NextSingle()), 0, 0),
                },
                new AliveDeadMesh
                {
                    Alive = NamedMesh.Palmtree,
                },
                new Collider(1),
                new Forces { },
                new Prop { },
                new Health(10)
                );

                // Boats are scaled by 2 and get a Bobber with frequency 0.5, base −0.35 and
                // amplitude 0.25. TimeOffset comes from a fresh Random for each boat and lies in
                // [0, 1000), so the boats do not start in step.
                pos3 = new Vector3(2, 0, 77);
                worldProvider.World.Create(new Transform(pos3)
                {
                    Scale = new Vector3(2f),
                    Rotation = Quaternion.CreateFromYawPitchRoll(MathHelper.ToRadians(0), MathHelper.ToRadians(0), MathHelper.ToRadians(0))
                },
                    new AliveDeadMesh
                    {
                        Alive = NamedMesh.Boat01,
                    },
                    new Bobber
                    {
                        Frequency = 0.5f,
                        Base = -0.35f,
                        Amplitude = 0.25f,
                        TimeOffset = 1000* (float) new Random().NextDouble()
                    },
                        new Collider(1),
                        new Forces { },
                        new Prop { },
                    new Health(50)
                    );

                // pos3 keeps Y = 0 from (2, 0, 77), so the second boat is at (55, 0, 77) with the
                // same bobbing settings.
                pos3.X = 55;
                pos3.Z = 77;
                worldProvider.World.Create(new Transform(pos3)
                {
                    Scale = new Vector3(2f),
                    Rotation = Quaternion.CreateFromYawPitchRoll(MathHelper.ToRadians(0), MathHelper.ToRadians(0), MathHelper.ToRadians(0))
                },
                    new AliveDeadMesh
                    {
                        Alive = NamedMesh.Boat02,
                    },
                    new Bobber
                    {
                        Frequency = 0.5f,
                        Base = -0.35f,
                        Amplitude = 0.25f,
                        TimeOffset = 1000 * (float)new Random().NextDouble()
                    },
                        new Collider(1),
                        new Forces { },
                        new Prop { },
                    new Health(50)
                    );

                // The third boat at (34, 0, 70) is turned slightly, with a yaw of −5°.
                pos3.X = 34;
                pos3.Z = 70;
                worldProvider.World.Create(new Transform(pos3)
                {
                    Scale = new Vector3(2f),
                    Rotation = Quaternion.CreateFromYawPitchRoll(MathHelper.ToRadians(-5), MathHelper.ToRadians(0), MathHelper.ToRadians(0))
                },
                    new AliveDeadMesh
                    {
                        Alive = NamedMesh.Boat03,
                    },
                    new Bobber
                    {
                        Frequency = 0.5f,
                        Base = -0.35f,
                        Amplitude = 0.25f,
                        TimeOffset = 1000 * (float)new Random().NextDouble()
                    },
                        new Collider(1),
                        new Forces { },
                        new Prop { },
                    new Health(50)
                    );


                // The first random cluster has 35 palms.
                for (int i = 0; i < 35; i++)
                {

                    // X = NextSingle() × 20 + 80, so the range is [80, 100); for example 0.5 gives
                    // 90. Z = NextSingle() × 10, so the range is [0, 10).
                    var ranX = r.NextSingle() * 20 + 80;
                    var ranZ = r.NextSingle() * 10;

                    // Random yaw in degrees, turned into radians below.
                    var finRan = r.NextSingle() * 360;

                    // These trees have only a Transform and an AliveDeadMesh, with no Collider,
                    // Forces, Prop or Health. They are still matched by the final query and
                    // lowered to Y = -1.
                    worldProvider.World.Create(new Transform(new Vector3(ranX, 0, ranZ))
                    {
                        Rotation = Quaternion.CreateFromYawPitchRoll(MathHelper.ToRadians(finRan), 0, 0)
                    },
                    new AliveDeadMesh
                    {
                        Alive = NamedMesh.Palmtree,
                    }
                    );
                }
              
                // The second cluster has 150 palms, with the same two components as the first.
                for (int i = 0; i < 150; i++)
                {

                    // X = NextSingle() × 20 − 20 gives [−20, 0), and Z = NextSingle() × 70 + 5
                    // gives [5, 75). For example, 0.5 and 0.5 give (−10, 0, 40).
                    var ranX = r.NextSingle() * 20 - 20;
                    var ranZ = r.NextSingle() * 70+5;

                    var finRan = r.NextSingle() * 360;

                    worldProvider.World.Create(new Transform(new Vector3(ranX, 0, ranZ))
                    {
                        Rotation = Quaternion.CreateFromYawPitchRoll(MathHelper.ToRadians(finRan), 0, 0)
                    },
                    new AliveDeadMesh
                    {
                        Alive = NamedMesh.Palmtree,
                    }
                    );
                }
                // Hand-placed palms across the middle of the map with random yaw and Health(25),
                // in contrast to the Health(10) palms above.
                pos5 = new Vector3(35, 0, 36);
                worldProvider.World.Create(new Transform(pos5)
                {
                    Rotation = Quaternion.CreateFromYawPitchRoll(MathHelper.ToRadians(r.NextSingle() * 360), 0, 0)
                },
                    new AliveDeadMesh
                    {
                        Alive = NamedMesh.Palmtree,
                    },
                    new Collider(1),
                    new Forces { },
                    new Prop { },
                new Health(25)
                )
                ;
                pos5 = new Vector3(35, 0, 41);
                worldProvider.World.Create(new Transform(pos5)
                    {
                        Rotation = Quaternion.CreateFromYawPitchRoll(MathHelper.ToRadians(r.NextSingle() * 360), 0, 0)
                    },
                    new AliveDeadMesh
                    {
                        Alive = NamedMesh.Palmtree,
                    },
                    new Collider(1),
                    new Forces { },
                    new Prop { },
                new Health(25)
                );

                pos5 = new Vector3(55, 0, 49);
                worldProvider.World.Create(new Transform(pos5)
                {
                    Rotation = Quaternion.CreateFromYawPitchRoll(MathHelper.ToRadians(r.NextSingle() * 360), 0, 0)
                },
                     new AliveDeadMesh
                     {
                         Alive = NamedMesh.Palmtree,
                     },
                     new Collider(1),
                     new Forces { },
                     new Prop { },
                    new Health(25)
                    );

                pos5 = new Vector3(37, 0, 54);
                worldProvider.World.Create(new Transform(pos5)
                {
                    Rotation = Quaternion.CreateFromYawPitchRoll(MathHelper.ToRadians(r.NextSingle() * 360), 0, 0)
                },
                    new AliveDeadMesh
                    {
                        Alive = NamedMesh.Palmtree,
                    },
                    new Collider(1),
                    new Forces { },
                    new Prop { },
                new Health(25)
                );

                pos5 = new Vector3(53, 0, 48);
                worldProvider.World.Create(new Transform(pos5)
                {
                    Rotation = Quaternion.CreateFromYawPitchRoll(MathHelper.ToRadians(r.NextSingle() * 360), 0, 0)
                },
                     new AliveDeadMesh
                     {
                         Alive = NamedMesh.Palmtree,
                     },
                     new Collider(1),
                     new Forces { },
                     new Prop { },
                    new Health(25)
                    );

                pos5 = new Vector3(50, 0, 40);
                worldProvider.World.Create(new Transform(pos5)
                {
                    Rotation = Quaternion.CreateFromYawPitchRoll(MathHelper.ToRadians(r.NextSingle() * 360), 0, 0)
                },
                     new AliveDeadMesh
                     {
                         Alive = NamedMesh.Palmtree,
                     },
                     new Collider(1),
                     new Forces { },
                     new Prop { },
                    new Health(25)
                    );

                pos5 = new Vector3(44, 0, 23);
                worldProvider.World.Create(new Transform(pos5)
                {
                    Rotation = Quaternion.CreateFromYawPitchRoll(MathHelper.ToRadians(r.NextSingle() * 360), 0, 0)
                },
                    new AliveDeadMesh
                    {
                        Alive = NamedMesh.Palmtree,
                    },
                    new Collider(1),
                    new Forces { },
                    new Prop { },
                new Health(25)
                );

                pos5 = new Vector3(67, 0, 10);
                worldProvider.World.Create(new Transform(pos5)
                {
                    Rotation = Quaternion.CreateFromYawPitchRoll(MathHelper.ToRadians(r.NextSingle() * 360), 0, 0)
                },
                     new AliveDeadMesh
                     {
                         Alive = NamedMesh.Palmtree,
                     },
                     new Collider(1),
                     new Forces { },
                     new Prop { },
                    new Health(25)
                    );

                pos5 = new Vector3(93, 0, 17);
                worldProvider.World.Create(new Transform(pos5)
                {
                    Rotation = Quaternion.CreateFromYawPitchRoll(MathHelper.ToRadians(r.NextSingle() * 360), 0, 0)
                },
                    new AliveDeadMesh
                    {
                        Alive = NamedMesh.Palmtree,
                    },
                    new Collider(1),
                    new Forces { },
                    new Prop { },
                new Health(25)
                );

                pos5 = new Vector3(93, 0, 47);
                worldProvider.World.Create(new Transform(pos5)
                {
                    Rotation = Quaternion.CreateFromYawPitchRoll(MathHelper.ToRadians(r.NextSingle() * 360), 0, 0)
                },
                    new AliveDeadMesh
                    {
                        Alive = NamedMesh.Palmtree,
                    },
                    new Collider(1),
                    new Forces { },
                    new Prop { },
                new Health(25)
                );

                pos5 = new Vector3(95, 0, 45);
                worldProvider.World.Create(new Transform(pos5)
                {
                    Rotation = Quaternion.CreateFromYawPitchRoll(MathHelper.ToRadians(r.NextSingle() * 360), 0, 0)
                },
                    new AliveDeadMesh
                    {
                        Alive = NamedMesh.Palmtree,
                    },
                    new Collider(1),
                    new Forces { },
                    new Prop { },
                new Health(25)
                );

                pos5 = new Vector3(92, 0, 59);
                worldProvider.World.Create(new Transform(pos5)
                {
                    Rotation = Quaternion.CreateFromYawPitchRoll(MathHelper.ToRadians(r.NextSingle() * 360), 0, 0)
                },
                    new AliveDeadMesh
                    {
                        Alive = NamedMesh.Palmtree,
                    },
                    new Collider(1),
                    new Forces { },
                    new Prop { },
                new Health(25)
                );

                pos5 = new Vector3(78, 0, 58);
                worldProvider.World.Create(new Transform(pos5)
                {
                    Rotation = Quaternion.CreateFromYawPitchRoll(MathHelper.ToRadians(r.NextSingle() * 360), 0, 0)
                },
                     new AliveDeadMesh
                     {
                         Alive = NamedMesh.Palmtree,
                     },
                     new Collider(1),
                     new Forces { },
                     new Prop { },
                    new Health(25)
                    );

                pos5 = new Vector3(92, 0, 59);
                worldProvider.World.Create(new Transform(pos5)
                {
                    Rotation = Quaternion.CreateFromYawPitchRoll(MathHelper.ToRadians(r.NextSingle() * 360), 0, 0)
                },
                    new AliveDeadMesh
                    {
                        Alive = NamedMesh.Palmtree,
                    },
                    new Collider(1),
                    new Forces { },
                    new Prop { },
                new Health(25)
                );

                pos5 = new Vector3(64, 0, 65);
                worldProvider.World.Create(new Transform(pos5)
                {
                    Rotation = Quaternion.CreateFromYawPitchRoll(MathHelper.ToRadians(r.NextSingle() * 360), 0, 0)
                },
                    new AliveDeadMesh
                    {
                        Alive = NamedMesh.Palmtree,
                    },
                    new Collider(1),
                    new Forces { },
                    new Prop { },
                new Health(25)
                );

                pos5 = new Vector3(53, 0, 54);
                worldProvider.World.Create(new Transform(pos5)
                {
                    Rotation = Quaternion.CreateFromYawPitchRoll(MathHelper.ToRadians(r.NextSingle() * 360), 0, 0)
                },
                     new AliveDeadMesh
                     {
                         Alive = NamedMesh.Palmtree,
                     },
                     new Collider(1),
                     new Forces { },
                     new Prop { },
                    new Health(25)
                    );

                // Local function used by the query below. It changes the Transform in place
                // through the ref parameter, so the change lands in the world's stored component.
                void SetAll(ref Transform tf, ref AliveDeadMesh nm)
                {
                    // Only palm meshes above −1 are changed. Palms already at or below −1 keep
                    // their height, and all other meshes are left alone.
                    if(nm.Alive == NamedMesh.Palmtree && tf.Position.Y > -1)
                    {
                        // Every palm placed at Y = 0 in this method ends up at −1, the same height
                        // as the torches.
                        tf.Position.Y = -1;
                    }
                }

                // This matches every entity in the world that has both a Transform and an
                // AliveDeadMesh, not just those created here, so palms added earlier by other code
                // are lowered too.
                var query = new QueryDescription().WithAll<Transform, AliveDeadMesh>();
                // Runs once, after all creates above. Palms created after this call are not
                // lowered, so new palm placement has to go before this query.
                worldProvider.World.Query(in query, (Entity e, ref Transform tf, ref AliveDeadMesh nm) => SetAll(ref tf, ref nm));

            }
        }
    }
}
