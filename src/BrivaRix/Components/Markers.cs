/*
 * Empty marker structs whose presence alone tags an entity, so systems can pick entities with
 * WithAll or skip them with WithNone. ImpactSystem queries entities that carry Impact and removes
 * it once the effect has been applied. PomegrenadeSystem finds its grenades through PomeGrenade.
 */
namespace BrivaRix.Components
{
    public struct Player
    {
    }

    public struct PlayerStructure
    {
    }

    public struct Prop
    {
    }

    public struct Turret
    {
    }

    public struct Wall
    {
    }

    public struct Barrel
    {
    }

    public struct BaseCore
    {
    }

    public struct Cursor
    {
    }

    public struct Cloud
    {
    }

    public struct WallMesh
    {
    }

    public struct WaterfallParticle
    {
    }

    public struct DisplayObject
    {
    }

    public struct RotationArrows
    {
    }

    public struct DebugColliderMarker
    {
    }

    public struct MarkedForRemoval
    {
    }

    public struct Trajectory
    {
    }

    public struct TutorialCircle
    {
    }

    public struct Impact
    {
    }

    public struct PomeGrenade
    {
    }

    public struct LaBombaDiGiorgio
    {
    }

    public struct SoundSystemTrack
    {
    }
}
