/*
 * Builds one instance of each entity factory, all sharing the same WorldProvider, and exposes each
 * one through a typed property so other code can reach a specific factory, as BaseCoreArchetype
 * does through wp.Archetype.HealthBar. The constructor also collects every factory into a list,
 * and LoadContent walks that list to pass the content manager to each factory in turn. The list is
 * filled only in the constructor, so loading content relies on construction having finished first.
 */
using System.Collections.Generic;
using BrivaRix.Archetype.Weapons;
using BrivaRix.Components.Weapons;
using BrivaRix.Systems;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace BrivaRix.Archetype
{
    public class Archetypes : Loadable
    {
        /// <summary>
        /// Holds the same objects as the properties, typed as Loadable so LoadContent can visit
        /// every factory the same way.
        /// </summary>
        private List<Loadable> archetypes;

        public EnemyArchetype Enemy { get; private set; }
        public ShotArchetype Shot { get; private set; }
        public WallArchetype Wall { get; private set; }
        public TowerArchetype Tower { get; private set; }
        public BaseCoreArchetype BaseCore { get; private set; }
        public PlayerArchetype Player { get; private set; }
        public CursorArchetype Cursor { get; private set; }
        public ImplosionArchetype Implosion { get; private set; }
        public ParticleArchetype Particle { get; private set; }
        public MiscArchetype Misc { get; private set; }
        public HealthBarArchetype HealthBar { get; private set; }
        public FlameArchetype Flame { get; private set; }
        public GrenadeArchetype Grenade { get; private set; }
        public MissileArchetype Missile { get; private set; }
        public ShockwaveArchetype Shockwave { get; private set; }
        public PomeGrenadeArchetype PomeGrenade { get; private set; }
        public SlimeNadeArchetype SlimeNade { get; private set; }
        public GustavArchetype Gustav { get; private set; }
        public ElectricArcArchetype ElectricArc { get; private set; }
        public ExplosiveBarrelArchetype ExplosiveBarrel { get; private set; }
        public PointLightArchetype PointLight { get; private set; }

        public Archetypes(WorldProvider wp)
        {
            // Each assignment sets its property and yields the same object into the collection
            // expression, so a property and its list entry are one instance. The order of this
            // list, not the order of the property declarations, decides the order of the
            // LoadContent calls: Enemy loads first and PointLight last.
            this.archetypes =
            [
                Enemy = new EnemyArchetype(wp),
                Shot = new ShotArchetype(wp),
                Wall = new WallArchetype(wp),
                Tower = new TowerArchetype(wp),
                BaseCore = new BaseCoreArchetype(wp),
                Implosion = new ImplosionArchetype(wp),
                Flame = new FlameArchetype(wp),
                Grenade = new GrenadeArchetype(wp),
                Missile = new MissileArchetype(wp),
                Shockwave = new ShockwaveArchetype(wp),
                PomeGrenade = new PomeGrenadeArchetype(wp),
                Particle = new ParticleArchetype(wp),
                SlimeNade = new SlimeNadeArchetype(wp),
                Gustav = new GustavArchetype(wp),
                Player = new PlayerArchetype(wp),
                Cursor = new CursorArchetype(wp),
                Misc = new MiscArchetype(wp),
                HealthBar = new HealthBarArchetype(wp),
                ElectricArc = new ElectricArcArchetype(wp),
                ExplosiveBarrel = new ExplosiveBarrelArchetype(wp),
                PointLight = new PointLightArchetype(wp)
            ];
        }

        /// <summary>
        /// Calls LoadContent on each entry in list order; if one factory throws, the loop stops and
        /// the factories after it are not loaded.
        /// </summary>
        public void LoadContent(ContentManager Content)
        {
            foreach (var archetype in archetypes)
                archetype.LoadContent(Content);
        }
    }
}
