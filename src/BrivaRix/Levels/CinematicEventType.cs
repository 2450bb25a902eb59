/*
 * Kinds of scripted cinematic events: spawning enemies, weapons and props, firing bullets or
 * Gustav shots, explosions, clearing the scene, and screen shake.
 */
namespace BrivaRix;

public enum CinematicEventType
{
    None,
    SpawnCrab,
    SpawnSplitter,
    SpawnGiorgioLaBomba,
    SpawnSeahorse,
    SpawnMissile,
    SpawnSlimeNade,
    SpawnGrenade,
    SpawnPommeGrenade,
    SpawnElectricTurret,
    SpawnFlamethrower,
    SpawnTeneTurret,
    SpawnTurret,
    SpawnWall,
    SpawnExplosiveBarrel,
    SpawnGameName,
    Drop2,
    ShootBullet,
    ShootGustav,
    Explosion,
    ClearEnemies,
    Clear,
    Screenshake,
    ExplodeDrop2,
}
